// Stands in for the Maximinus engine: pad input, with the keyboard standing in for pad one.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Maximinus
{
	public class InputV3
	{
		public delegate void EndFindPadDelegate(GameTime gameTime);
		public delegate void ButtonActionDelegate(GameTime gameTime, Buttons button, Utils.Input.PressOrRelease pressOrRelease);

		static readonly (Buttons button, Keys key)[] Mapping =
		{
			(Buttons.A, Keys.A), (Buttons.B, Keys.B), (Buttons.X, Keys.X), (Buttons.Y, Keys.Y),
			(Buttons.LeftShoulder, Keys.Q), (Buttons.RightShoulder, Keys.E), (Buttons.Start, Keys.Enter), (Buttons.Back, Keys.Escape)
		};

		public static Vector2 DirectionAllSticksCombined;
		public static Vector2 Triggers;

		readonly EndFindPadDelegate endFindPad;
		readonly ButtonActionDelegate buttonAction;
		readonly HashSet<Buttons> pressed = new HashSet<Buttons>(), swallowed = new HashSet<Buttons>();
		bool realPadFound;

		public bool PadIndexFound { get; private set; }
		public PlayerIndex PlayerIndex { get; private set; }
		public bool SinglePadDisconnected { get { return realPadFound && !GamePad.GetState(PlayerIndex).IsConnected; } }

		public InputV3(EndFindPadDelegate endFindPad, ButtonActionDelegate buttonAction)
		{
			this.endFindPad = endFindPad;
			this.buttonAction = buttonAction;
		}

		public virtual void Update(GameTime gameTime)
		{
			GamePadState pad = GamePad.GetState(PlayerIndex.One);
			KeyboardState keys = Keyboard.GetState();

			Vector2 direction = pad.ThumbSticks.Left + pad.ThumbSticks.Right;
			if (keys.IsKeyDown(Keys.Left) || pad.IsButtonDown(Buttons.DPadLeft)) direction.X -= 1;
			if (keys.IsKeyDown(Keys.Right) || pad.IsButtonDown(Buttons.DPadRight)) direction.X += 1;
			if (keys.IsKeyDown(Keys.Up) || pad.IsButtonDown(Buttons.DPadUp)) direction.Y += 1;
			if (keys.IsKeyDown(Keys.Down) || pad.IsButtonDown(Buttons.DPadDown)) direction.Y -= 1;
			if (direction.LengthSquared() > 1)
			{
				direction.Normalize();
			}
			DirectionAllSticksCombined = direction;
			Triggers = new Vector2(keys.IsKeyDown(Keys.Z) ? 1 : pad.Triggers.Left, keys.IsKeyDown(Keys.C) ? 1 : pad.Triggers.Right);

			foreach ((Buttons button, Keys key) in Mapping)
			{
				bool down = pad.IsButtonDown(button) || keys.IsKeyDown(key);
				if (!PadIndexFound)
				{
					if (down && button == Buttons.A)
					{
						PadIndexFound = true;
						PlayerIndex = PlayerIndex.One;
						realPadFound = pad.IsButtonDown(button);
						swallowed.Add(button);
						endFindPad(gameTime);
					}
				}
				else if (swallowed.Contains(button))
				{
					if (!down)
					{
						swallowed.Remove(button);
					}
				}
				else if (down)
				{
					pressed.Add(button);
					buttonAction(gameTime, button, Utils.Input.PressOrRelease.Press);
				}
				else if (!down && pressed.Remove(button))
				{
					buttonAction(gameTime, button, Utils.Input.PressOrRelease.Release);
				}
			}
		}
	}
}
