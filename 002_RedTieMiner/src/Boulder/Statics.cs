/*
 * Gathers game-wide static values: content folder paths, movement constants, a shared Character
 * and Input, and a per-frame check for whether gameplay may update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Maximinus;

namespace Boulder
{
	public class Statics
	{
		#region paths

		public class Paths
		{
			public static readonly string Tex = "Textures/";
			/// <summary>
			/// Derived from Tex, so changing Tex moves these subfolders too.
			/// </summary>
			public static readonly string TexChars = Tex + "Characters/";
			public static readonly string Sprites = Tex + "Sprites/";
			public static readonly string TexTools = Tex + "Tools/";
			public static readonly string Levels = "Levels/";
			public static readonly string Effects = "Effects/";
		}

		#endregion

		public static readonly int[] Sides = new int[] {1, -1};
		public static readonly bool[] Bools = new bool[] { true, false };
		public enum ID { TOOL_DOUBLE_DODGE, TOOL_SPRING, TOOL_COAL_TO_DIAMONDS }

		public const float Gravity = 0.3f;
		public const float RunSpeed = 4.5f;
		public const float JumpSpeed = 9f;
		public const float MaxVeloY = 12f;

		public static Character mainChar;

		public static Input input = new Input();

		/// <summary>
		/// True only when every check passes: map and shop transitions are zero, LaunchRatio is
		/// exactly 1, the game window is active, and no single pad is disconnected.
		/// </summary>
		public static bool UpdateGameplay { get { return Map.Instance.Transition == 0 && Shop.Instance.Transition == 0 && GUI.ToolList.Instance.UpdateGameplay && WorldRotator.LaunchRatio == 1 && ExitLocator.UpdateGameplay && Menus.UpdateGameplay && MaximinusGame.Instance.IsActive && !input.SinglePadDisconnected; } }

		/// <summary>
		/// Money is hidden whenever the map is shown.
		/// </summary>
		public static bool ShowMoney { get { return !Map.Instance.Shown; } }
	}
}
