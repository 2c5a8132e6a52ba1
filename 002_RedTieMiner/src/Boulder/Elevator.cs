/*
 * Lets the player choose one of four directions and start an elevator shaft from the cell next to
 * the character. OnLaunch resets the direction to Up. ActualDraw maps the stick to its dominant
 * axis, recomputes the adjacent start cell and draws a line of markers about half a screen long.
 * OnProjectileLaunch passes that cell to PersistentEntities and starts its ElevatorBuilder item,
 * which lays the shaft. The direction, step table and marker counts are static so
 * PersistentEntities can read them while building and while placing the cabin.
 */
using System;

using Microsoft;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Maximinus;

namespace Boulder
{
	class Elevator : AimAndReleaseTool
	{
		private Cell SelectedCell;

		public enum Direction
		{
			Down,
			Up,
			Left,
			Right
		}

		public static Direction direction;
		/// <summary>
		/// Unit steps indexed by Direction, in level coordinates where Y grows downward; the order
		/// must match the enum.
		/// </summary>
		public static readonly Vector2[] Directions = new Vector2[]
		{
			Vector2.UnitY,
			-Vector2.UnitY,
			-Vector2.UnitX,
			Vector2.UnitX
		};
		public static Point indicatorCellsCount;

		public Elevator(string description, int price, float reloadTime, float ratioNeededByShot)
			: base(ID.Elevator, Rectangle.Empty, Rectangle.Empty, 0f, false, description, price, reloadTime, ratioNeededByShot, false)
		{
			// Whole cells in half the screen on each axis, e.g. a 1280x720 screen with 32-unit
			// cells gives (20, 11).
			indicatorCellsCount = new Point((int)(MaximinusGame.Draw2D.ScreenSize.X / 2 / BoulderDataTypes.DataTypes.CellSize), (int)(MaximinusGame.Draw2D.ScreenSize.Y / 2 / BoulderDataTypes.DataTypes.CellSize));
			SelectedCell = null;
		}

		public override void OnLaunch()
		{
			base.OnLaunch();
			direction = Direction.Up;
		}

		protected override void OnProjectileLaunch()
		{
			base.OnProjectileLaunch();

			if (SelectedCell != null)
			{
				rateOfFire.Shoot();
				// Seeds the builder with its first target, no previous link and a zero counter.
				// Start re-arms the builder's timer; its position is not read for elevator items
				// in DrawAll.
				PersistentEntities.ElevatorBuilderCell = SelectedCell;
				PersistentEntities.ElevatorBuilderPreviousCell = null;
				PersistentEntities.ElevatorBuilderCellCounter = 0;
				PersistentEntities.ElevatorBuilder.Start(Vector2.Zero);
				AudioBoulder.PlaySFX(AudioBoulder.SFXID.DoorChange);
			}
		}

		public override bool InhibitActivateBis
		{
			get
			{
				// Activation is held while a shaft is still being laid.
				return PersistentEntities.ElevatorBuilder.Alive;
			}
		}

		public override void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
		{
			AimAndShootLogic();

			if (status == Status.Shooting || status == Status.AfterProjectileStopped)
			{
				status = Status.None;
			}
			if (Transition.Transition > 0)
			{
				if (status == Status.Aiming &&
					Statics.input.CurrentDirectionAllSticks.Length() > 0.3f)
				{
					Direction previousDirection = direction;
					Vector2 Norm = Vector2.Normalize(Statics.input.CurrentDirectionAllSticks * new Vector2(1f, -1f));
					// The dominant axis wins and ties go to the vertical axis. Because Y was
					// negated, a positive Norm.Y means down.
					if (Math.Abs(Norm.X) > Math.Abs(Norm.Y))
					{
						direction = (Norm.X > 0f) ? Direction.Right : Direction.Left;
					}
					else
					{
						direction = (Norm.Y > 0f) ? Direction.Down : Direction.Up;
					}

					if (direction != previousDirection)
					{
						AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu);
					}
				}

				SelectedCell = Level.Instance.GetCell(new Point(Statics.mainChar.PosLevel.X + (int)Math.Sign(Directions[(int)direction].X),
					Statics.mainChar.PosLevel.Y + (int)Math.Sign(Directions[(int)direction].Y)));

				Vector2 RealPosTmp = CameraBoulder.Instance.LevelPosToScreenPos(SelectedCell.RealPosInLevel);
				// Draws count minus one markers from the start cell, using the X count for
				// Left/Right and the Y count for Up/Down; e.g. a Y count of 11 draws 10 markers.
				for (int i = 0; i < (direction == Direction.Left || direction == Direction.Right ? indicatorCellsCount.X : indicatorCellsCount.Y) - 1; i++)
				{
					Maximinus.MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, RealPosTmp, Level.whiteMarker, Color.White * Transition.Transition * 0.6f);
					RealPosTmp += BoulderDataTypes.DataTypes.CellSize * Directions[(int)direction];
				}
			}
		}
	}
}
