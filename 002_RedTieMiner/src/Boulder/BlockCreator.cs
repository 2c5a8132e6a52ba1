/*
 * Lets the player turn an empty cell on a ring around the character into an unbreakable block.
 * OnLaunch preselects the cell two columns ahead in the facing direction. While the tool is
 * visible, ActualDraw runs the shared aim-and-shoot logic, tints each ring cell white or red and
 * moves the selection to the cell the stick points at. OnProjectileLaunch then places the block
 * only if CanCreate still accepts the selected cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Boulder;

using Maximinus;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using BoulderDataTypes;

namespace Boulder
{
	class BlockCreator : AimAndReleaseTool
	{
		/// <summary>
		/// Twelve offsets forming the border of the 5x5 square around the character, without its
		/// four corners; drawing, aiming and keeping the selection all depend on this list.
		/// </summary>
		private static readonly List<Point> Offsets = new List<Point>()
		{
			new Point(-1, -2), new Point(0, -2), new Point(1, -2),
			new Point(-2, -1), new Point(2, -1),
			new Point(-2, 0), new Point(2, 0),
			new Point(-2, 1), new Point(2, 1),
			new Point(-1, 2), new Point(0, 2), new Point(1, 2)
		};

		private Cell SelectedCell;

		public BlockCreator(string description, int price, float reloadTime, float ratioNeededByShot)
			: base(ID.BlockCreator, Rectangle.Empty, Rectangle.Empty, 0f, false, description, price, reloadTime, ratioNeededByShot, false)
		{
		}

		public override void OnLaunch()
		{
			base.OnLaunch();

			// For example, a character at (10,5) facing left (VeloSens false) gets (8,5), which is
			// one of the Offsets.
			SelectedCell = Level.Instance.GetCell(Statics.mainChar.PosLevel.X + 2 * (Statics.mainChar.VeloSens ? 1 : -1), Statics.mainChar.PosLevel.Y);
		}

		protected override void OnProjectileLaunch()
		{
			base.OnProjectileLaunch();
			
			if (SelectedCell != null)
			{
				if (CanCreate(SelectedCell))
				{
					AudioBoulder.PlaySFX(AudioBoulder.SFXID.BlockCreating);
					// The reload is consumed only when a block is actually placed; a refused cell
					// only plays the error sound.
					rateOfFire.Shoot();
					SelectedCell.BaseType = BaseType.Unbreakable;
					SelectedCell.Scale = 0;
				}
				else
				{
					AudioBoulder.PlaySFX(AudioBoulder.SFXID.Error);
				}
			}
		}

		public override void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
		{
			AimAndShootLogic();

			// Both shot states go back to None in the same call, so the tool never stays in them
			// between frames.
			if (status == Status.Shooting || status == Status.AfterProjectileStopped)
			{
				status = Status.None;
			}

			if (Transition.Transition > 0)
			{
				Point CharPos = Statics.mainChar.PosLevel;

				// A stick below 0.3 magnitude counts as not aiming, so a resting stick keeps the
				// current selection. The stick's Y is negated so its angle can be compared with
				// the offset angles in level coordinates.
				bool isAiming = status == Status.Aiming && Statics.input.CurrentDirectionAllSticks.Length() > 0.3f;
				double wantedAngle = isAiming ? Maximinus.MyMath.AngleRadFromVectorNorm(Vector2.Normalize(Statics.input.CurrentDirectionAllSticks * new Vector2(1f, -1f))) : 0d;

				foreach (Point offset in Offsets)
				{
					Point pointTmp = new Point(CharPos.X + offset.X, CharPos.Y + offset.Y);
					Cell cellTmp = Level.Instance.GetCell(pointTmp);
					Vector2 posScreenTmp = CameraBoulder.Instance.LevelPosToScreenPos(pointTmp);
					if (cellTmp != Level.OutOfBorderCell)
					{
						Color color = Color.White * Transition.Transition;

						if (!CanCreate(cellTmp))
						{
							color = Color.Red * Transition.Transition;
						}

						Maximinus.MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, posScreenTmp, Level.whiteMarker, color * 0.6f);

						double pointAngle = Maximinus.MyMath.AngleRadFromVectorNorm(Vector2.Normalize(new Vector2(offset.X, offset.Y)));
						// The tolerance is π/15, about 12 degrees either side. Neighbouring
						// offsets are about 26.6 degrees or more apart, so some stick directions
						// between them select nothing.
						if (isAiming && Math.Abs(pointAngle - wantedAngle) < 2 * Math.PI / 15 / 2)
						{
							Cell oldSelectedCell = SelectedCell;
							SelectedCell = cellTmp;
							if (SelectedCell != oldSelectedCell)
							{
								AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu);
							}
						}
					}

					// Drops the selection once it is no longer on the ring relative to the
					// character's current cell, for example after the character moves.
					if (SelectedCell != null)
					{
						Point offsetTmp = new Point(SelectedCell.RealPosInLevel.X - CharPos.X, SelectedCell.RealPosInLevel.Y - CharPos.Y);
						if (!Offsets.Contains(offsetTmp))
						{
							SelectedCell = null;
						}
					}

					if (SelectedCell == Level.OutOfBorderCell)
					{
						SelectedCell = null;
					}
				}
				// The highlight appears only when the transition is complete.
				if (SelectedCell != null && Transition.Transition == 1f)
				{
					Vector2 SelectedPos = CameraBoulder.Instance.LevelPosToScreenPos(SelectedCell.RealPosInLevel);
					Maximinus.MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, SelectedPos, Textures.Sheet.SourceRectangle(Level.cellSelectedIndex), CanCreate(SelectedCell) ? Color.White : Color.Red);
				}
			}
		}

		private bool CanCreate(Cell c)
		{
			// A cell accepts a block only when it has no base type and SolidIndex -1. Its centre
			// (world position plus half a cell) must also be more than 80 world units from the
			// shop door.
			return (c.BaseType == BaseType.None && c.SolidIndex == -1 && Vector2.Distance(SpecialItem.DoorShopPos, CameraBoulder.Instance.LevelPosToWorldPos(c.RealPosInLevel) + Vector2.One * DataTypes.CellSize / 2f) > 80f);
		}
	}
}
