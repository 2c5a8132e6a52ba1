// Stands in for the Maximinus engine: marketplace trial, save storage and music playlist.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;

namespace Maximinus
{
	public static class Trial
	{
		public static bool IsTrial { get; set; } = true;

		public static bool IsTrialAndCanPurchase(PlayerIndex player)
		{
			return IsTrial;
		}
	}

	public static class Storage
	{
		static string file;

		public static void Initialize(string name)
		{
			file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RedTieMiner", name);
		}

		public static byte[] Load(int size, out int position)
		{
			byte[] data = File.ReadAllBytes(file);
			if (data.Length < size)
			{
				throw new EndOfStreamException(file);
			}
			position = size;
			return data;
		}

		public static void Save(byte[] data)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllBytes(file, data);
		}
	}
}

namespace Maximinus.Audio
{
	public static class SongPlaylist
	{
		static List<Song> songs;
		static int current = -1;

		public static bool Muted { get; set; }

		public static void LoadContent(string path, List<string> names, float volume, int unused)
		{
			List<Song> loaded = new List<Song>();
			foreach (string name in names)
			{
				loaded.Add(MaximinusGame.ContentManager.Load<Song>(path + name));
			}
			MediaPlayer.Volume = volume;
			songs = loaded;
		}

		internal static void Update()
		{
			if (songs == null || songs.Count == 0)
			{
				return;
			}
			MediaPlayer.IsMuted = Muted;
			if (MediaPlayer.State == MediaState.Stopped)
			{
				current = (current + 1) % songs.Count;
				MediaPlayer.Play(songs[current]);
			}
		}
	}
}
