// Stands in for the Maximinus engine: content loading and its data types.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using MaximinusDataTypes;

namespace Maximinus
{
	public class ContentManager : Microsoft.Xna.Framework.Content.ContentManager
	{
		readonly Dictionary<string, object> cache = new Dictionary<string, object>();

		public ContentManager(IServiceProvider services, string root) : base(services, root)
		{
		}

		string FullPath(string name)
		{
			return Path.Combine(AppContext.BaseDirectory, RootDirectory, name);
		}

		Texture2D LoadTexture(string file)
		{
			using (FileStream stream = File.OpenRead(file))
			{
				return Texture2D.FromStream(MaximinusGame.Draw2D.Device, stream);
			}
		}

		public override T Load<T>(string assetName)
		{
			lock (cache)
			{
				if (cache.TryGetValue(assetName, out object cached))
				{
					return (T)cached;
				}
			}
			string path = FullPath(assetName);
			object asset;
			if (typeof(T) == typeof(Texture2D))
			{
				asset = LoadTexture(path + ".png");
			}
			else if (typeof(T) == typeof(SoundEffect))
			{
				using (FileStream stream = File.OpenRead(path + ".wav"))
				{
					asset = SoundEffect.FromStream(stream);
				}
			}
			else if (typeof(T) == typeof(Song))
			{
				string file = Path.GetRelativePath(Environment.CurrentDirectory, path + ".ogg");
				if (!File.Exists(file))
				{
					throw new FileNotFoundException(file);
				}
				asset = Song.FromUri(assetName, new Uri(file, UriKind.Relative));
			}
			else if (typeof(T) == typeof(TextureLayered))
			{
				List<Layer> layers = new List<Layer>();
				for (int i = 0; File.Exists(Path.Combine(path, i + ".png")) || i == 0; i++)
				{
					layers.Add(new Layer { Tex = LoadTexture(Path.Combine(path, i + ".png")) });
				}
				asset = new TextureLayered { Layers = layers.ToArray() };
			}
			else if (typeof(T) == typeof(SpriteSheet))
			{
				asset = new SpriteSheet(LoadTexture(path + ".png"), File.ReadAllLines(path + ".txt"));
			}
			else
			{
				asset = base.Load<T>(assetName);
			}
			lock (cache)
			{
				cache[assetName] = asset;
			}
			return (T)asset;
		}
	}
}

namespace MaximinusDataTypes
{
	public class Layer
	{
		public Texture2D Tex;
	}

	public class TextureLayered
	{
		public Layer[] Layers;
	}

	public class SpriteSheet
	{
		public readonly Texture2D Texture;
		readonly List<string> names = new List<string>();
		readonly List<Rectangle> rectangles = new List<Rectangle>();

		public SpriteSheet(Texture2D texture, string[] lines)
		{
			Texture = texture;
			foreach (string line in lines)
			{
				string[] p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (p.Length == 5)
				{
					names.Add(p[0]);
					rectangles.Add(new Rectangle(int.Parse(p[1]), int.Parse(p[2]), int.Parse(p[3]), int.Parse(p[4])));
				}
			}
		}

		public int GetIndex(string name)
		{
			int index = names.IndexOf(name);
			if (index < 0)
			{
				throw new KeyNotFoundException("Sprite sheet has no rectangle named " + name);
			}
			return index;
		}

		public Rectangle SourceRectangle(int index)
		{
			return rectangles[index];
		}

		public Rectangle SourceRectangle(string name)
		{
			return rectangles[GetIndex(name)];
		}
	}
}
