/*
 * Places, updates and draws a level's special objects: the start door that leads to the shop, the
 * end door, the exit sack animation and the intro phone. LoadContent builds one static instance of
 * each and puts those made with useAutoDraw into the shared items list that the static Draw walks.
 * Reset must then run for each level to move them to that level's start and end cells. Each door
 * owns four panel sub-items that slide apart as the character nears, and the Position setter moves
 * the panels along with the door. Stepping into a door opens the shop or the end-of-level menu
 * once per entry.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Maximinus;
using BoulderDataTypes;

namespace Boulder
{
	public class SpecialItem : ObjDrawUpdate
	{
		#region enums

		public enum ID
		{
			DoorStart,
			DoorEnd,
			Undef,
			Phone,
			Exit
		}

		#endregion

		#region variables

		private readonly Rectangle srcRect;
		private Animation2DPlayer anim;

		private Vector2 worldPos;
		private Rectangle worldRectangle;
		/// <summary>
		/// The half sizes use integer division, so a source 33 pixels wide gives an offset of 16.
		/// </summary>
		public Vector2 WorldPosCenter { get { return worldPos + new Vector2(srcRect.Width / 2, srcRect.Height / 2); } }
		private readonly ID Id;
		private ObjDrawUpdateWithTransition Transition;
		private Vector2 offset;

		/// <summary>
		/// Door panels; only doors create them, and the parent door draws them, since they are kept
		/// out of the items list.
		/// </summary>
		private SpecialItem[] subItems;

		/// <summary>
		/// Whether the character stood inside the door on the previous frame, so entering the door
		/// triggers its action only once.
		/// </summary>
		private bool condition1;

		#endregion

		#region static variables

		private static List<SpecialItem> items = new List<SpecialItem>(); 

		#region rect of each piece of door

		private static Rectangle rectDoorL;
		private static Rectangle rectDoorLL;
		private static Rectangle rectDoorRR;
		private static Rectangle rectDoorR;
		private static Rectangle rectDoorOutside;
		private static Rectangle rectBulle;
		#endregion

		private static Animation2DPlayer exitAnim;
		private static Animation2DPlayer phoneAnim;

		#region pos door

		public static Vector2 DoorShopPos;

		public static Vector2 DoorEndPos;

		#endregion

		private static SpecialItem DoorStartOutline;
		private static SpecialItem DoorStartAnim;
		private static SpecialItem DoorExitOutline;
		private static SpecialItem DoorExitAnim;
		private static SpecialItem ExitAnim;
		public static SpecialItem PhoneAnim;

		//To play the sound only once
		private static bool CanSeeEndDoor;
		#endregion

		#region static methods

		public static void LoadContent()
		{
			// The door rectangles must be loaded before the door constructors below, which pass
			// them to their panels.
			rectDoorL = Textures.Sheet.SourceRectangle("doorL");
			rectDoorLL = Textures.Sheet.SourceRectangle("doorLL");
			rectDoorR = Textures.Sheet.SourceRectangle("doorR");
			rectDoorRR = Textures.Sheet.SourceRectangle("doorRR");
			rectDoorOutside = Textures.Sheet.SourceRectangle("doorOutside");

			exitAnim.PlayAnimation(new Animation2D(MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.Sprites + "endSpriteAnim").Layers, 0.166f, true));

			DoorStartOutline = new SpecialItem(ID.Undef, rectDoorOutside, Vector2.Zero, false, true);
			DoorStartAnim = new SpecialItem(ID.DoorStart, rectDoorOutside, Vector2.Zero, true, true);

			DoorExitOutline = new SpecialItem(ID.Undef, rectDoorOutside, Vector2.Zero, false, true);
			DoorExitAnim = new SpecialItem(ID.DoorEnd, rectDoorOutside, Vector2.Zero, true, true);

			// The exit item's bounds come from the first layer of its animation.
			ExitAnim = new SpecialItem(ID.Exit, new Rectangle(0, 0, exitAnim.Animation.Layers[0].Tex.Width, exitAnim.Animation.Layers[0].Tex.Height), Vector2.Zero, false, true);

			phoneAnim.PlayAnimation(new Animation2D(MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.Sprites + "phone").Layers, 0.0664f, true)); 

			// The phone sits at the fixed cell position (36.5, 18.5), scaled to world units.
			PhoneAnim = new SpecialItem(ID.Phone, phoneAnim, new Vector2(36.5f, 18.5f) * DataTypes.CellSize, false, true);

			rectBulle = Textures.Sheet.SourceRectangle("bulle");
		}

		public static void Draw()
		{
			foreach(SpecialItem obj in items)
			{
				obj.Draw(MaximinusGame.gameTime);
			}
		}

		#endregion

		#region properties

		public Vector2 Position
		{
			// Setting the position also rebuilds the culling rectangle and moves every sub-item to
			// the same point; the panels then differ only by their offsets.
			set
			{
				worldPos = value;
				worldRectangle = new Rectangle((int)worldPos.X, (int)worldPos.Y, srcRect.Width, srcRect.Height);

				if(subItems != null)
				{
					foreach(SpecialItem subItem in subItems)
						subItem.Position = value;
				}
			}
		}

		#endregion

		#region constructors
		/// <summary>
		/// Takes its bounds from the animation's first layer; the chained constructor runs first,
		/// so the item is already registered and positioned when anim is assigned.
		/// </summary>
		public SpecialItem(SpecialItem.ID id, Animation2DPlayer anim, Vector2 worldPos, bool useAutoUpdate, bool useAutoDraw)
			:this(id, new Rectangle(0, 0, anim.Animation.Layers[0].Tex.Width, anim.Animation.Layers[0].Tex.Height), worldPos, useAutoUpdate, useAutoDraw)
		{
			this.anim = anim;
		}

		public SpecialItem(SpecialItem.ID Id, Rectangle srcRect, Vector2 worldPos, bool useAutoUpdate, bool useAutoDraw)
			: base(useAutoUpdate, false)
		{
			// Sub-items pass false here, so only top-level items end up in items.
			if(useAutoDraw)
				SpecialItem.items.Add(this);

			this.Id = Id;
			this.srcRect = srcRect;
			Position = worldPos;
			offset = Vector2.Zero;

			switch(Id)
			{
				case ID.DoorStart:
				case ID.DoorEnd:
					{
						Transition = new ObjDrawUpdateWithTransition(0.66f, false, true, false);
						subItems = new SpecialItem[]{
							new SpecialItem(ID.Undef, rectDoorLL, this.worldPos, false, false),
							new SpecialItem(ID.Undef, rectDoorL, this.worldPos, false, false),
							new SpecialItem(ID.Undef, rectDoorRR, this.worldPos, false, false),
							new SpecialItem(ID.Undef, rectDoorR, this.worldPos, false, false)
						};
						condition1 = false;
						break;
					}
			}
		}

		#endregion

		#region methods

		public override void Draw(GameTime gameTime)
		{
			// Items outside the camera rectangle are not drawn.
			if(CameraBoulder.Instance.FrustrumRectangle.Intersects(worldRectangle))
			{
				switch(Id)
				{
					case ID.DoorStart:
					case ID.DoorEnd:
						{
							if(Id == ID.DoorEnd)
							{
								// The exit-in-sight sound plays on the first visible frame;
								// because the flag clears whenever the door leaves the view, it
								// plays again each time the door comes back into view.
								if(!CanSeeEndDoor)
									AudioBoulder.PlaySFX(AudioBoulder.SFXNoDoubleID.ExitInSight);

								CanSeeEndDoor = true;
							}
							
							foreach(SpecialItem si in subItems)
								si.DrawSpecialItem();

							break;
						}
					case ID.Exit:
						{
							// The exit animation is drawn at its rectangle's center and freezes,
							// with a time scale of 0, while gameplay is paused.
							exitAnim.Draw(MaximinusGame.gameTime, MaximinusGame.Draw2D.SpriteBatch, CameraBoulder.Instance.WorldToScreenPos(worldPos) + new Vector2(worldRectangle.Width / 2, worldRectangle.Height / 2), Statics.UpdateGameplay ? 1 : 0);

							break;
						}
					case ID.Phone:
					default:
						{
							DrawSpecialItem();
							break;
						}

				}
			}
			else
			{
				if(Id == ID.DoorEnd)
				{
					CanSeeEndDoor = false;
				}
			}
		}

		public void DrawSpecialItem()
		{
			if(Id == ID.Phone && !Level.IsIntro) //We don't want to show the phone on the main menu
				return;

			// The screen position is rounded to whole pixels.
			Vector2 screenPos = Drawing2D.RoundFloatPos(CameraBoulder.Instance.WorldToScreenPos(worldPos) + offset);

			// Without an animation, the item is drawn from the shared sheet using srcRect at its
			// top-left screen position.
			if(anim.Animation != null)
			{
				float timeScale = 1;
				int layer = -1;

				switch(Id)
				{	
					case ID.Phone:
						{
							// The phone animates only while it rings during gameplay; otherwise it
							// shows its first layer as a still image centered on its position.
							timeScale = (Intro.PhoneRinging && Statics.UpdateGameplay) ? 1 : 0;	
							if(!Intro.PhoneRinging) //If its ringing we still show the phone
							{
								layer = 0;
								// A speech bubble is drawn while the dialog transition is above 0,
								// scaled to three times the transition value.
								if(Intro.PhoneDialogChange.Transition > 0)
								{

									SpriteEffects spriteEffects = Intro.PhoneDialogStatus == 0 ? SpriteEffects.None : SpriteEffects.FlipHorizontally;

									Vector2 tempScreenPos = screenPos;
	
									// Dialog status 0 puts the bubble two bubble widths left of
									// the phone and 35 pixels up; any other status mirrors the
									// bubble and puts it two widths right of the character, at the
									// phone's height.
									if(Intro.PhoneDialogStatus == 0)
									{
										tempScreenPos.X -= rectBulle.Width * 2;
										tempScreenPos.Y -= 35;
									}
									else
									{
										tempScreenPos.X = (int)(CameraBoulder.Instance.WorldToScreenPos(Statics.mainChar.Position).X + rectBulle.Width * 2);
									}


									MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, tempScreenPos, rectBulle, Color.White, 0, new Vector2(rectBulle.Width / 2, rectBulle.Height / 2), Intro.PhoneDialogChange.Transition * 3, spriteEffects, 0);

									// The text is shifted toward the bubble's top-left by an
									// amount that grows with the transition.
									MaximinusGame.Draw2D.DrawString(Intro.PhoneDialogs[Intro.PhoneDialogStatus], tempScreenPos - new Vector2(rectBulle.Width / 2 + 5, rectBulle.Height / 2 + 3) * Intro.PhoneDialogChange.Transition, Color.Black, Intro.PhoneDialogChange.Transition);
								}
							}
							break;
						}
					default:
						timeScale = Statics.UpdateGameplay ? 1 : 0;
						break;
				}

				// A layer of -1 means the animation plays; any set layer draws that frame as a
				// still image.
				if(layer == -1)
				{
					anim.Draw(MaximinusGame.gameTime, MaximinusGame.Draw2D.SpriteBatch, screenPos, timeScale);
				}
				else
					MaximinusGame.Draw2D.SpriteBatch.Draw(anim.Animation.Layers[layer].Tex, screenPos, null, Color.White, 0, new Vector2(anim.Animation.Layers[layer].Tex.Width / 2, anim.Animation.Layers[layer].Tex.Height / 2), 1, SpriteEffects.None, 0);
			}
			else
				MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, screenPos, srcRect, Color.White);
		}

		public override void Update(GameTime gameTime)
		{
			if(Id == ID.DoorStart || Id == ID.DoorEnd)
			{
				bool oldTransitionState = Transition.Shown;
				// The door opens while the living character is within 200 units of the door
				// center.
				Transition.Shown = Statics.mainChar.Alive && (Vector2.Distance(Statics.mainChar.Position, WorldPosCenter) < 200);
				
				// Squaring the transition eases the slide; for example, a transition of 0.5 gives
				// a quarter of the full slide.
				Vector2 direction = Vector2.UnitX * (float)Math.Pow(Transition.Transition, 2);

				// At full transition, panels 0 and 1 slide left by 0.4 and 0.8 cells, and panels 2
				// and 3 slide right by the same amounts.
				subItems[0].offset = direction * -(DataTypes.CellSize * 0.4f);
				subItems[1].offset = direction * -(DataTypes.CellSize * 0.8f);

				subItems[2].offset = direction * (DataTypes.CellSize * 0.4f);
				subItems[3].offset = direction * (DataTypes.CellSize * 0.8f);

				// The door sound plays once for each change between open and closed.
				if(oldTransitionState != Transition.Shown)
					AudioBoulder.PlaySFX(AudioBoulder.SFXID.DoorChange);

				//Collide with character
				Vector2 diff = Statics.mainChar.Position - (WorldPosCenter + (Vector2.UnitY * DataTypes.CellSize * 0.4f));
				// The character counts as inside when within 10 units horizontally and 30
				// vertically of a point 0.4 cells below the door center.
				bool condition2 = Statics.mainChar.Alive && Math.Abs(diff.X) < 10 && Math.Abs(diff.Y) < 30;

				// Acts only on the frame the character enters, so standing in the door does not
				// reopen the shop or menu every frame.
				if(condition1 == false)
				{
					if(condition2)
					{
						if(Id == ID.DoorStart)
						{
							Shop.Instance.Enable(Shop.Mode.Shop);
						}
						else
							if(Id == ID.DoorEnd)
							{
								// Passing the current level number makes Progression count the
								// next level as unlocked.
								Progression.Save(Level.Instance.LevelNumber);

								// Level number 4 shows the last-level menu instead of the normal
								// end menu.
								if(Level.Instance.LevelNumber == 4)
								{
									Menus.EndLastLevel.Enable();
								}
								else
									Menus.EndLevel.Enable();

								AudioBoulder.PlaySFX(AudioBoulder.SFXID.ExitReached);
							}
					}
				}

				condition1 = condition2;
			}
		}

		public static void Reset()
		{
			Vector2 v;
			// The intro has no start door, so in the intro only the end door and the exit are
			// moved.
			if(!Level.IsIntro)
			{
				// The start door goes at the start cell plus the door offset, shifted back half a
				// cell, then nudged 0.1 cell left and 0.15 cell up.
				v = CameraBoulder.Instance.LevelPosToWorldPos(Level.Instance.StartCell.RealPosInLevel) + Vector2.One * DataTypes.CellSize * (Utils.PointToVec2(StartShopPos.OffsetDoor) + new Vector2(-0.5f, -0.5f)) - (Vector2.UnitX * (DataTypes.CellSize * 0.1f)) - (Vector2.UnitY * (DataTypes.CellSize * 0.15f));

				DoorStartOutline.Position = v;
				DoorStartAnim.Position = v;

				DoorShopPos = DoorStartAnim.WorldPosCenter;
			}

			v = CameraBoulder.Instance.LevelPosToWorldPos(Level.Instance.EndCell.RealPosInLevel);

			//Sac loot
			ExitAnim.Position = v - new Vector2(exitAnim.Animation.Layers[0].Tex.Width / 2, exitAnim.Animation.Layers[0].Tex.Height / 2) - (Vector2.UnitY * DataTypes.CellSize * 2.5f);

			//Porte
			Vector2 pos = v + (Vector2.UnitY * DataTypes.CellSize * 0.375f) + (Vector2.UnitX * -43f);
			// The end door sits 0.375 cells below the end cell and 43 units to its left, and the
			// exit sack is centered 2.5 cells above that cell.
			DoorExitOutline.Position = pos;
			DoorExitAnim.Position = pos;

			// AudioBoulder.Update measures its 750-unit music mute distance against this center.
			DoorEndPos = DoorExitAnim.WorldPosCenter;
		}
		#endregion
	}
}
