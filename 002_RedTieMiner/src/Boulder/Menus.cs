/*
 * Builds every in-game menu, routes controller input to whichever one is open, and draws them
 * together with the animated title screen. LoadContent must run once before anything else: it
 * creates the static AllMenus list that each Menus constructor appends to, along with the static
 * menu instances. AcceptInput and UpdateGameplay read the menus' Transition.Shown flags to decide
 * who gets input and whether gameplay runs. HandleInput changes those flags and sets the deferred*
 * fields. DrawAll runs each frame and carries out the deferred restart, level load or return to
 * the main menu once the menu has slid out and the fade to black is complete.
 */
using System;
using System.Collections.Generic;
using Maximinus;
using MaximinusDataTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Utils = Maximinus.Utils;
using System.Text;
using System.Threading;

namespace Boulder
{
	public class Menus
	{
		/// <summary>
		/// Each value is the command a selectable item triggers. Level-choice items store a level
		/// number cast to this type instead, and HandleInput casts it back to int, so the values 0
		/// to 4 also serve as level indices for that one menu.
		/// </summary>
		enum ActionCode
		{
			// Fake label, not a selectable item
			None,
			
			// Pause chain
			Pause_Resume,
			Pause_KillMyself,
			Pause_RestartLevel,
			Pause_MainMenu,
			
			// Restart
			RestartLevel_No,
			RestartLevel_Yes,
			
			// Quit
			Quit_Yes,
			Quit_No,
			
			// Main
			MainPlay,
			MainCredits,
			
			// Level End
			EndLevel_Next,
			EndLevel_MainMenu
		}
		
		/// <summary>
		/// Decides per-menu behaviour in Enable, HandleInput and DrawAll, such as which buttons are
		/// ignored, extra vertical offset and which deferred action a hidden menu carries out.
		/// </summary>
		enum ID { Pause, ConfirmRestartLevel, ConfirmQuit, EndLevel, EndLastLevel, ChooseLevel, Credits, Main }
		
		/// <summary>
		/// Ratio from 0 to 1 of how much of the character layers on the title screen has been
		/// revealed, top to bottom; it only ever increases.
		/// </summary>
		static float TitleScreenCharacterFade = 0.0f;
		
		/// <summary>
		/// One row of a menu: a selectable command, or a non-selectable label when Selectable is
		/// false. PulseLabel makes the text pulse between white and red.
		/// </summary>
		class Item
		{
			public readonly ActionCode actionCode;
			public readonly string Name;
			public bool Enabled, Selectable, PulseLabel;
			public UIBoxBoulder Box;

			public Item(ActionCode actionCode, string Name) : this(actionCode, Name, true, false) {}

			public Item(ActionCode actionCode, string Name, bool Selectable, bool pulseLabel)
			{
				this.actionCode = actionCode;
				this.Selectable = Selectable;
				this.PulseLabel = pulseLabel;
				// Selectable items and pulsing labels get three leading spaces, which leave room
				// for the small box and pointer drawn to the left of the text.
				this.Name = ((Selectable || PulseLabel) ? "   " : "") + Name;
				Enabled = true;
				Box = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(10, 10), Point.Zero, UIBoxBoulder.CenterMode.Center);
			}
			
			public static readonly Item Separator = new Item((ActionCode)(-1), "", false, false);
			/// <summary>
			/// Labels built here use ActionCode.None, so SetDefaultSelection and the stick handler
			/// skip over them.
			/// </summary>
			public static Item NewSeparator(string Name, bool pulseLabel) { return new Item(ActionCode.None, Name, false, pulseLabel); }
		}

		List<Item> Items;

		private const float PosXCenter = 250.0f;
		private const float GapY = 50;
		private const float pointerScale = 0.5f;
		public ObjDrawUpdateWithTransition Transition;
		private UIBoxBoulder backgroundBox;
 
 		/// <summary>
 		/// Used as the inside width of the start-prompt box on the title screen.
 		/// </summary>
 		private const int RepositionOffset = 60;

		private readonly ID Id;
		/// <summary>
		/// previousSelection is where the pointer animates from; selectionChange runs from 0 to 1
		/// as the pointer slides to selection.
		/// </summary>
		int selection, previousSelection;
		ObjDrawUpdateWithTransition selectionChange;
		static readonly string Locked = "        LOCKED";
		
		/// <summary>
		/// Only meaningful on a selectable item; for a level-choice item it is the level number,
		/// not a real command.
		/// </summary>
		private ActionCode SelectedAction { get { return Items[selection].actionCode; } }

		/// <summary>
		/// Single shared instances created by LoadContent; all menu traffic goes through these
		/// statics.
		/// </summary>
		public static Menus Pause, ConfirmQuit, ConfirmRestartLevel, MainMenu, EndLevel, EndLastLevel, ChooseLevel, Credits;
		private static List<Menus> AllMenus;
		private static UIBoxBoulder StartPromptBox;
		private static ObjDrawUpdateWithTransition StartPrompt;
		private static float FontSizeYOver2;
		private static Vector2 pointerOrigin;
		/// <summary>
		/// Requests that DrawAll carries out once the fade to black has finished;
		/// deferredLoadAndStartLevel is -1 when nothing is pending, and -2 is used for a first
		/// start with no unlocked levels.
		/// </summary>
		public static bool deferredRestartLevel, deferredMainMenu;
		public static int deferredLoadAndStartLevel;
		private static Layer[] TitleScreen;
		private static Animation2DPlayer titleScreenAnimTypo, titleScreenAnimTie;
		private static ObjDrawUpdateWithTransition titleScreenAnimBGChange;
		private static Rectangle buttonA, titleScreenAnimBG, screenCredits, screenCreditsFooter;

		/// <summary>
		/// Needs AllMenus to exist and the font to be loaded, because the background size is
		/// measured from the item text and the instance registers itself in AllMenus.
		/// </summary>
		private Menus(ID Id, List<Item> items)
		{
			this.Id = Id;
			Items = items;
			Transition = new ObjDrawUpdateWithTransition(0.66f, false, true, false);
			
			// The background box is sized once here from the item names, so later changes to Items
			// do not resize it.
			Point boxInsideSize = ComputeInsideSize;
			backgroundBox = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, boxInsideSize, Point.Zero, UIBoxBoulder.CenterMode.Center);
			
			selectionChange = new ObjDrawUpdateWithTransition(0.2f, true, true, false);
			
			SetDefaultSelection();
			// Registration order sets the order AcceptInput and DrawAll visit the menus in.
			AllMenus.Add(this);
		}

		static int titleScreenAnimTypoStopFrame = -1;
		
		/// <summary>
		/// Height is one GapY per item. Width is the widest text, plus 1.5 item-box widths for
		/// selectable rows, plus five box widths of margin. With the 10-pixel item box, a
		/// selectable row 100 px wide gives 100 + 15 + 50 = 165.
		/// </summary>
		private Point ComputeInsideSize
		{
			get { Point insideSize = new Point(0, (int)(Items.Count * GapY)); float x;
				foreach (Item i in Items)
				{
					x = Maximinus.MaximinusGame.Draw2D.Font.MeasureString(i.Name).X;
					if (i.Selectable) { x += i.Box.InsideSize.X * 3 / 2; }
					if (x > insideSize.X) { insideSize.X = (int)x; }
				}
				// All item boxes share the same 10x10 inside size, so the first item's box stands
				// in for every one.
				if (Items.Count > 0) { insideSize.X += Items[0].Box.InsideSize.X * 5; }
				return insideSize; }
		}

		/// <summary>
		/// Shows the menu and resets the state tied to it. Opening the main menu cancels a pending
		/// level load, opening Pause cancels a pending return to the main menu, and opening
		/// ConfirmRestartLevel cancels a pending restart.
		/// </summary>
		public void Enable()
		{
			Transition.Shown = true;
			// For ChooseLevel, item c+1 holds level 4-c, and it becomes selectable when that level
			// number is at most NumberOfUnlockedLevels. With 2 unlocked levels, levels 2, 1 and 0
			// are selectable and any higher ones are shown as LOCKED.
			if (Id == ID.ConfirmRestartLevel) { deferredRestartLevel = false; }
			else if (Id == ID.Main) { deferredLoadAndStartLevel = -1; }
			else if (Id == ID.Pause) { AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu); deferredMainMenu = false; }
			else if (Id == ID.ChooseLevel) { for (int c = 0; c < Level.NbLevels; c++) { ChooseLevel.Items[c + 1].Selectable = 4 - c <= Progression.NumberOfUnlockedLevels; } }
			// Runs after the Selectable flags above are refreshed, so the pointer lands on an
			// unlocked item.
			SetDefaultSelection();
		}
		
		/// Avoid the Items[0] separator
		private void SetDefaultSelection()
		{
			selection = 0;
			// Credits has no selectable items, so the search below would never stop on one; its
			// selection stays at 0 and no pointer is drawn for it.
			if (Id == ID.Credits) { return; }
			while (!Items[selection].Selectable) { selection++; }
			previousSelection = selection;
			// Sets the pointer animation to its finished state, so it appears directly on the
			// default item without sliding.
			selectionChange.ForceResetWithoutTransition(true);
		}
		
		public static void LoadContent()
		{
			// Must come before any Menus constructor runs, since each one adds itself to this
			// list.
			AllMenus = new List<Menus>();
		
			// The pointer sprite belongs to the shop, so Shop.Instance must already be loaded. The
			// origin is the centre of its first frame.
			pointerOrigin = new Vector2(Shop.Instance.selectionTex.Layers[0].Tex.Width / 2, Shop.Instance.selectionTex.Layers[0].Tex.Height / 2);
			FontSizeYOver2 = MaximinusGame.Draw2D.Font.MeasureString("ASDKJIOSFJD").Y / 2;
			
			TitleScreen = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.Sprites + "TitleScreen").Layers;
			titleScreenAnimTypo.PlayAnimation(new Animation2D(MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.Sprites + "TitleScreenAnimTypography").Layers, 0.0333f, false));
			titleScreenAnimTie.PlayAnimation(new Animation2D(MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.Sprites + "TitleScreenAnimTie").Layers, 0.08325f, true));
			titleScreenAnimBG = Textures.Sheet.SourceRectangle("TitleScreenAnimBG");
			// Its 0 to 1 transition drives the horizontal scroll of the title-screen background
			// strip; DrawAll restarts it each time it reaches 1.
			titleScreenAnimBGChange = new ObjDrawUpdateWithTransition(11.888101f, false, true, false);
			titleScreenAnimBGChange.Shown = true;
			screenCredits = Textures.Sheet.SourceRectangle("ScreenCredits");
			screenCreditsFooter = Textures.Sheet.SourceRectangle("ScreenCreditsFooter");
			StartPromptBox = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(RepositionOffset, 50), new Point(270, 600), UIBoxBoulder.CenterMode.Center);
			StartPromptBox.Shown = true;
			StartPrompt = new ObjDrawUpdateWithTransition(0.5f, false, true, false);
			buttonA = Textures.Sheet.SourceRectangle("buttonA");

			deferredMainMenu = false;
			deferredRestartLevel = false;
			deferredLoadAndStartLevel = -1;
			
			// The leading spaces shift YES, NO and PAUSED to the right inside the centred box.
			string yes = "               YES", no = "               NO", paused = "      PAUSED";
			
			{
			List<Item> list = new List<Item>(); list.Add(Item.NewSeparator(paused, true));
			list.Add(new Item(ActionCode.Pause_Resume, "RESUME"));
			list.Add(new Item(ActionCode.Pause_KillMyself, "SUICIDE"));
			list.Add(new Item(ActionCode.Pause_RestartLevel, "RESTART LEVEL"));
			list.Add(new Item(ActionCode.Pause_MainMenu, "MAIN MENU"));
			Pause = new Menus(ID.Pause, list);
			}
			
			{
			List<Item> list = new List<Item>(); list.Add(Item.NewSeparator("RESTART LEVEL ?", true));
			list.Add(new Item(ActionCode.RestartLevel_Yes, yes));
			list.Add(new Item(ActionCode.RestartLevel_No, no));
			ConfirmRestartLevel = new Menus(ID.ConfirmRestartLevel, list);
			}
			
			{
			List<Item> list = new List<Item>(); list.Add(Item.NewSeparator("REALLY QUIT ?", true));
			list.Add(new Item(ActionCode.Quit_Yes, yes));
			list.Add(new Item(ActionCode.Quit_No, no));
			ConfirmQuit = new Menus(ID.ConfirmQuit, list);
			}
			
			{
			List<Item> list = new List<Item>();
			list.Add(new Item(ActionCode.MainPlay, "PLAY"));
			list.Add(new Item(ActionCode.MainCredits, "CREDITS"));
			MainMenu = new Menus(ID.Main, list);
			}

			{
			List<Item> list = new List<Item>(); list.Add(Item.NewSeparator("LEVEL CHOICE", true));
			for (int l = 0; l < Level.NbLevels; l++)
			{
				// The list is filled from the highest level down to 0, so the top row is the last
				// level. The action code carries the level number j, and when the display number
				// is 0 extra padding is added to its label.
				int j = 4 - l; int i = Level.DisplayNumber(j);
				list.Add(new Item((Menus.ActionCode)j, "     LEVEL " + (i != 0 ? "" : "   ") + i, true, false));
			}
			ChooseLevel = new Menus(ID.ChooseLevel, list);
			}
			
			// The same label object is added several times; its long run of spaces only serves to
			// widen the credits box, and the rows give it height.
			Item SeparatorHorizontal = Item.NewSeparator("                                                                ", false);
			{
			List<Item> list = new List<Item>(); list.Add(Item.NewSeparator("                CREDITS", true));
			list.Add(SeparatorHorizontal);
			list.Add(SeparatorHorizontal);
			list.Add(SeparatorHorizontal);
			list.Add(SeparatorHorizontal);
			list.Add(SeparatorHorizontal);
			list.Add(SeparatorHorizontal);
			list.Add(SeparatorHorizontal);
			Credits = new Menus(ID.Credits, list);
			}
			
			{
			List<Item> list = new List<Item>(); list.Add(Item.NewSeparator("CONGRATULATIONS  ", true));
			list.Add(new Item(ActionCode.EndLevel_Next, "       NEXT LEVEL", true, false));
			list.Add(new Item(ActionCode.EndLevel_MainMenu, "       MAIN MENU", true, false));
			EndLevel = new Menus(ID.EndLevel, list);
			}
			
			{
			List<Item> list = new List<Item>(); list.Add(Item.NewSeparator("CONGRATULATIONS  ", true));
			list.Add(Item.NewSeparator("      YOU REACHED THE", false));
			list.Add(Item.NewSeparator("      EXIT OF THE MINE", false));
			list.Add(Item.NewSeparator("... TO BE CONTINUED ...", false));
			list.Add(new Item(ActionCode.EndLevel_MainMenu, "       MAIN MENU", true, false));
			EndLastLevel = new Menus(ID.EndLastLevel, list);
			}
			
			// The purchase button appears only for trial players and is drawn in DrawAll; the
			// label origin is half the text size, with X reduced to 0.75 of that.
			PurchaseButtonMainMenu = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(280, 50), new Point(252, 619), new Point(-252, 619), true, false, 0.66f);
			PurchaseLabelOrigin = Maximinus.MaximinusGame.Draw2D.Font.MeasureString(PurchaseLabel) / 2;
			PurchaseLabelOrigin.X *= 0.75f;
			PurchaseButtonMainMenu.SetTexture(Textures.Sheet.Texture, Textures.Sheet.SourceRectangle("buttonY"));
			PurchaseButtonMainMenu.TextureListHorizontal.Add(Rectangle.Empty);
			PurchaseButtonMainMenu.TextureListHorizontal.Add(Rectangle.Empty);
			PurchaseButtonMainMenu.TextureListHorizontal.Add(Rectangle.Empty);
			
			DontResetMoneyAndTools = false;
		}
		
		static readonly string PurchaseLabel = "        UNLOCK\nFULL VERSION";
		static Vector2 PurchaseLabelOrigin;
		public static UIBoxBoulder PurchaseButtonMainMenu;
		
		public static bool DontResetMoneyAndTools = false;

		/// <summary>
		/// The first shown menu in creation order receives the input. Menu transitions always hide
		/// one menu before showing the next, so normally only one is shown.
		/// </summary>
		public static bool AcceptInput(out Menus menuInput)
		{
			foreach (Menus menu in AllMenus)
			{
				if (menu.Transition.Shown) { menuInput = menu; return true; }
			}
			menuInput = null; return false;
		}
	
		/// <summary>
		/// Gameplay is paused while any menu is shown or any deferred action is still waiting for
		/// the fade to finish.
		/// </summary>
		public static bool UpdateGameplay
		{	
			get
			{
				if (deferredRestartLevel || deferredMainMenu || deferredLoadAndStartLevel != -1) { return false; }
				foreach (Menus menu in AllMenus)
				{
					if (menu.Transition.Shown) { return false; }
				}
				return true;
			}	
		}
		
		public static System.Text.StringBuilder LevelNameStringBuilder = new StringBuilder(10);
		private static readonly string LevelNamePre = "LEVEL   ";
		private static readonly string LevelNameMiddle = "-";
		
		/// <summary>
		/// Builds the level title without allocating. Example: a display number of -3 gives "LEVEL
		/// " + "-" + "3". Then it starts the fade to black, hides the calling menu and stores the
		/// level number for DrawAll, which loads it once the Main menu is hidden and the fade and
		/// load bar have both reached 1.
		/// </summary>
		public static void DeferredLoadAndStartLevel(int newLevelNumber, Menus menuInput)
		{
			// -2 stands for the first start with nothing unlocked and is titled as level 0.
			int displayNumber = newLevelNumber == -2 ? 0 : Level.DisplayNumber(newLevelNumber);

			Utils.IntToString_NoAlloc(System.Math.Abs(displayNumber), LevelNameStringBuilder);
			
			if (displayNumber < 0) { LevelNameStringBuilder.Insert(0, LevelNameMiddle); }
			
			LevelNameStringBuilder.Insert(0, LevelNamePre);
			
			Main.fadeToBlackChange.Shown = true;
			menuInput.Transition.Shown = false;
			deferredLoadAndStartLevel = newLevelNumber;
		}
		
		/// <summary>
		/// Buttons map to menu actions: A activates, B closes the closable menus, Back acts as B
		/// except on the main menu (which asks to quit) and on the quit and end-level screens
		/// (ignored), and Start only resumes from Pause.
		/// </summary>
		public static void HandleInput(Menus menuInput, Buttons button)
		{
			switch (button)
			{
				case Buttons.Back:
				if (menuInput.Id == ID.ConfirmQuit || menuInput.Id == ID.EndLevel || menuInput.Id == ID.EndLastLevel) {
					//ignore
				} else if (menuInput.Id == ID.Main) {
					AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu);
					MainMenu.Transition.Shown = false;
					ConfirmQuit.Enable();
				} else {
					HandleInput(menuInput, Buttons.B);
				}
				break;
				
				case Buttons.Start:
				if (menuInput.Id == ID.Pause) { HandleInput(menuInput, Buttons.B); }
				break;

				case Buttons.A:
				if (menuInput.Id == ID.ChooseLevel)
				{
					AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu);
					// Level-choice items store the level number as their action code.
					int newLevelNumber = (int)menuInput.SelectedAction;
					// Level 0 chosen with nothing unlocked becomes -2, so the start counts as the
					// very first one.
					if (newLevelNumber == 0 && Progression.NumberOfUnlockedLevels == 0) { newLevelNumber = -2; }
					DeferredLoadAndStartLevel(newLevelNumber, ChooseLevel);
				} else if (menuInput.Id == ID.Credits) {
					
					HandleInput(menuInput, Buttons.B);
					
				} else { switch (menuInput.SelectedAction)
				{
					//Pause
					case ActionCode.Pause_Resume:
					HandleInput(Pause, Buttons.B);
					break;

					case ActionCode.Pause_KillMyself:
					Statics.mainChar.KillBloodExplosion();
					HandleInput(Pause, Buttons.B);
					break;

					case ActionCode.Pause_RestartLevel:
					// Pause is closed first and the confirmation opened second, so only one menu
					// is shown at a time and AcceptInput picks the confirmation.
					HandleInput(Pause, Buttons.B);
					ConfirmRestartLevel.Enable();
					break;

					case ActionCode.Pause_MainMenu:
					// The actual teardown happens in DrawAll once Pause has slid out and the
					// screen is black.
					HandleInput(Pause, Buttons.B);
					Main.fadeToBlackChange.Shown = true;
					deferredMainMenu = true;
					break;
					
					case ActionCode.RestartLevel_Yes:
					HandleInput(ConfirmRestartLevel, Buttons.B);
					Main.fadeToBlackChange.Shown = true;
					deferredRestartLevel = true;
					break;

					case ActionCode.RestartLevel_No:
					HandleInput(ConfirmRestartLevel, Buttons.B);
					break;
					
					case ActionCode.Quit_Yes:
					AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu);
					MaximinusGame.Instance.Exit();
					break;

					case ActionCode.Quit_No:
					HandleInput(ConfirmQuit, Buttons.B);
					break;

					case ActionCode.MainPlay:
					MainMenu.Transition.Shown = false;
					if (Progression.NumberOfUnlockedLevels > 0)
					{
						AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu);
						ChooseLevel.Enable();
					} else {
						// With nothing unlocked the level list is skipped: the last row (level 0)
						// is selected and activated straight away, which leads to the -2 first
						// start.
						ChooseLevel.selection = ChooseLevel.Items.Count - 1;
						HandleInput(ChooseLevel, Buttons.A);
					}
					break;

					case ActionCode.MainCredits:
					AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu);
					MainMenu.Transition.Shown = false;
					Credits.Enable();
					break;
					
					//Level End
					case ActionCode.EndLevel_Next:
					AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu);
					DontResetMoneyAndTools = true;
					// Modulo wraps the last level back to level 0. The flag is set before the
					// deferred start, and LoadContent resets it to false.
					DeferredLoadAndStartLevel((Level.Instance.LevelNumber + 1) % Level.NbLevels, EndLevel);
					break;
					
					case ActionCode.EndLevel_MainMenu:
					AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu);
					menuInput.Transition.Shown = false;
					Main.fadeToBlackChange.Shown = true;
					deferredMainMenu = true;
					break;
				} }
				break;
				
				// The main and end-level menus are not listed here, so B never closes them.
				case Buttons.B:
				switch (menuInput.Id)
				{
					case ID.Pause:
					case ID.ConfirmRestartLevel:
					case ID.ConfirmQuit:
					case ID.ChooseLevel:
					case ID.Credits:
					AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu);
					menuInput.Transition.Shown = false;
					break;
				}
				break;
			}
		}
		
		/// <summary>
		/// Moves the selection with the stick. There is a 0.8 dead zone, and a new move waits until
		/// the previous pointer slide has finished (Transition == 1).
		/// </summary>
		public static void HandleInput(Menus menuInput, Vector2 stickDir)
		{
			if (menuInput.Id == ID.Credits) { return; }
			if (Math.Abs(stickDir.Y) < 0.8f) { return; }
			if (menuInput.selectionChange.Transition != 1) { return; }
			menuInput.previousSelection = menuInput.selection;
			// Resets the slide to 0 and starts it again, so the pointer animates from
			// previousSelection to the new item.
			menuInput.selectionChange.ForceResetWithoutTransition(false);
			menuInput.selectionChange.Shown = true;
			do
			{
				// Pushing up (positive Y) lowers the index, and items are drawn top to bottom by
				// index. Steps wrap at both ends and repeat until a selectable item is reached, so
				// labels are skipped.
				menuInput.selection -= Math.Sign(stickDir.Y);
				if (menuInput.selection < 0) { menuInput.selection += menuInput.Items.Count; }
				else if (menuInput.selection == menuInput.Items.Count) { menuInput.selection = 0; }
			} while (!menuInput.Items[menuInput.selection].Selectable);
		}

		/// <summary>
		/// Draws the title screen while no controller is bound or no level exists, then every menu
		/// that is still on screen. It also runs the pending deferred actions and the trial
		/// purchase button.
		/// </summary>
		public static void DrawAll()
		{
			if (!Statics.input.PadIndexFound || Level.Instance == null)
			{
				bool indexZero = MaximinusGame.SplashScreenFinished(4, 1);
				bool stopIfTie = true;
				
				// The background strip moves 600 px left as titleScreenAnimBGChange goes from 0 to
				// 1; its X also depends on the strip's width.
				Rectangle creditsRect = new Rectangle(927 - (int)(600 * titleScreenAnimBGChange.Transition) + titleScreenAnimBG.Width * 4, 177, 138, 114);
				for (int i = 0; i < TitleScreen.Length; i++)
				{
					Rectangle textureRect = new Rectangle(0, 0, TitleScreen[0].Tex.Width, TitleScreen[0].Tex.Height);
					Color c = Color.White;
					if (i == 2 || i == 3)
					{
						if (i == 2 && MaximinusGame.ContentLoadFinished
						&& TitleScreenCharacterFade != 1 && MaximinusGame.SplashScreenFinished(4, 0))
						{
							// The character layers start revealing only after loading and the
							// splash screen are done, and then keep growing each frame until fully
							// shown.
							TitleScreenCharacterFade = Utils.incrementRatio(TitleScreenCharacterFade, 120);
						}
						// Layers 2 and 3 are cropped to the top TitleScreenCharacterFade share of
						// their height, so they unroll downward.
						textureRect = new Rectangle(0, 0, TitleScreen[i].Tex.Width, (int)(TitleScreen[i].Tex.Height * TitleScreenCharacterFade));
						// Layer 3 is drawn after layer 2, so its height sets the final value; the
						// tie animation appears once more than 182 source rows are revealed.
						stopIfTie = textureRect.Height > 182;
					} else if (i == 1)
					{
						// Layer 1 is grey (150/255) while the strip's centre is near x=999 and
						// brightens back to white on a squared curve as that distance grows to 90
						// px.
						c = Utils.LerpColor(new Color((150 / 255.0f) * Vector3.One), Color.White, (float)Math.Pow(Utils.clampRatio(Math.Abs(creditsRect.Center.X - 999) / 90.0f), 2));
					}
					// Everything is drawn at 3x scale; layers below index 3 are shifted 60 px
					// right.
					MaximinusGame.Draw2D.SpriteBatch.Draw(
						TitleScreen[i].Tex, (i < 3 ? Vector2.UnitX * 60 : Vector2.Zero), textureRect, c, 0, Vector2.Zero, 3, SpriteEffects.None, 0
					);
					// The moving strip is drawn right after layer 0, so it sits behind every other
					// layer.
					if (i == 0)
					{
						MaximinusGame.Draw2D.SpriteBatch.Draw(
							Textures.Sheet.Texture,
							creditsRect,
							titleScreenAnimBG,
							Color.White
						);
					}
				}
				
				if (stopIfTie) { titleScreenAnimTie.Draw(MaximinusGame.gameTime, MaximinusGame.Draw2D.SpriteBatch, new Vector2(193.0f, 179.0f) * 3 + Vector2.UnitX * 60, null, 1, 0.0f, SpriteEffects.None, 0.0f, Color.White, 3); }
				
				StartPrompt.Shown = indexZero && !Statics.input.PadIndexFound;
				if (StartPrompt.Transition > 0)
				{
					// The prompt slides in from the left: at transition 0 it is offset by its full
					// centre X, at 1 by nothing.
					StartPromptBox.Offset = Vector2.UnitX * StartPromptBox.screenCenterPos.X * (1 - StartPrompt.Transition) * -1;
					StartPromptBox.Draw(MaximinusGame.gameTime);
					MaximinusGame.Draw2D.SpriteBatch.Draw(
						Textures.Sheet.Texture,
						StartPromptBox.screenCenterPos + StartPromptBox.Offset,
						buttonA,
						Utils.LerpColor(Color.White, Color.Gray, MaximinusGame.PulsingRatioSmooth(MaximinusGame.gameTime, 1.5f))
						* StartPromptBox.Transition,
						0, new Vector2(buttonA.Width / 2, buttonA.Height / 2), 1, SpriteEffects.None, 0
					);
				}
				if (indexZero)
				{
					// Restarting at 1 turns the one-way background scroll into an endless loop.
					if (titleScreenAnimBGChange.Transition == 1)
					{
						titleScreenAnimBGChange.ForceResetWithoutTransition(false);
						titleScreenAnimBGChange.Shown = true;
					}

					if (titleScreenAnimTypo.IsFinished)
					{
						// Once the typography animation ends, the frame is recorded and the
						// animation replays after more than 240 frames; it is not drawn during
						// that pause.
						if (titleScreenAnimTypoStopFrame == -1) { titleScreenAnimTypoStopFrame = MaximinusGame.CurrentFrame; }
						else if (MaximinusGame.CurrentFrame - titleScreenAnimTypoStopFrame > 40*6)
						{
							titleScreenAnimTypoStopFrame = -1;
							titleScreenAnimTypo.ReplayAnimation(titleScreenAnimTypo.Animation);
						}
					} else
					{
						titleScreenAnimTypo.Draw(MaximinusGame.gameTime, MaximinusGame.Draw2D.SpriteBatch, new Vector2(titleScreenAnimTypo.Animation.Layers[0].Tex.Width / 2, titleScreenAnimTypo.Animation.Layers[0].Tex.Height / 2) * 3, null, 1, 0.0f, SpriteEffects.None, 0.0f, Color.White, 3); 
					}
				}
			}
			foreach (Menus menu in AllMenus)
			{
				// Deferred actions run only when this menu is hidden, has fully slid out and the
				// fade to black has reached 1, so the change happens behind a black screen.
				if (menu.Transition.Shown == false && menu.Transition.Transition <= 0 && Main.fadeToBlackChange.Transition == 1)
				{
					if (menu.Id == ID.ConfirmRestartLevel && deferredRestartLevel)
					{
						deferredRestartLevel = false;
						new Level();
					} else if (menu.Id == ID.Main && deferredLoadAndStartLevel != -1 && Main.loadBarChange.Transition == 1)
					{
						Level.LoadData(deferredLoadAndStartLevel);
						deferredLoadAndStartLevel = -1;
						new Level();				
					} else if (menu.Id == ID.Pause && deferredMainMenu)
					{
						// The level is marked unloaded, then every level lock is taken before
						// Level.Instance is cleared, so holders of those locks never see it
						// disappear midway; the locks are released in the same list order.
						Level.Instance.Loaded = false;
						
						foreach (object o in Level.UpdateThread.Locks_LevelInstance) { Monitor.Enter(o); }
						deferredMainMenu = false;
						Level.Instance = null;
						foreach (object o in Level.UpdateThread.Locks_LevelInstance) { Monitor.Exit(o); }
						
						// Showing the main menu and lifting the fade come last, after the level is
						// gone.
						MainMenu.Enable();
						Main.fadeToBlackChange.Shown = false;
					}
				}
				if (menu.Transition.Transition > 0)
				{
					// The box slides in from x=-250 to 250 as the transition runs from 0 to 1; Y
					// is the screen centre plus a per-menu shift.
					float X = MathHelper.Lerp(-250, Menus.PosXCenter, menu.Transition.Transition);
					menu.backgroundBox.Offset = new Vector2(X, MaximinusGame.Draw2D.ScreenSize.Y / 2);
					if (menu.Id == ID.Main) { menu.backgroundBox.Offset.Y += 100f; }
					else if (menu.Id == ID.ChooseLevel) { menu.backgroundBox.Offset.Y += 120f; }
					else if (menu.Id == ID.Credits) { menu.backgroundBox.Offset.Y += 120.0f; menu.backgroundBox.Offset.X -= 40; menu.backgroundBox.Offset.X += 40; }
					else if (menu.Id == ID.ConfirmQuit && Level.Instance == null) { menu.backgroundBox.Offset.Y += 120.0f; }
					
					menu.backgroundBox.Shown = menu.Transition.Shown;
					menu.backgroundBox.Draw(MaximinusGame.gameTime);
					// Rows are centred on the box: with 3 items the first is at centre-50, then
					// centre and centre+50.
					float itemY = menu.backgroundBox.Offset.Y - GapY * (menu.Items.Count * 0.5f - 0.5f);
					
					foreach (Item item in menu.Items)
					{
						item.Box.Shown = item.Selectable && menu.Transition.Shown;
						// Each item box sits 2.5 box widths (25 px) inside the background's left
						// edge; the text starts 1.5 box widths further right for selectable and
						// level rows.
						item.Box.Offset = new Vector2(menu.backgroundBox.Offset.X - menu.backgroundBox.InsideSize.X / 2 + item.Box.InsideSize.X * 5 / 2, itemY);
						item.Box.Draw(MaximinusGame.gameTime);

						bool isLevelItem = menu.Id == ID.ChooseLevel && !item.PulseLabel;
						// A locked level row shows LOCKED in grey instead of its name; pulsing
						// labels cycle between white and red, and everything fades with the menu's
						// transition.
						MaximinusGame.Draw2D.DrawStringWithSelectEffect(
							isLevelItem && !item.Selectable ? Locked : item.Name,
							new Vector2(item.Box.Offset.X + item.Box.InsideSize.X * 3 / 2 * ((item.Selectable || isLevelItem) ? 1 : 0), itemY - FontSizeYOver2),
							Color.Black * menu.Transition.Transition,
							(item.PulseLabel ? (Utils.LerpColor(Color.White, Color.Red, 1-MaximinusGame.PulsingRatioSmooth(MaximinusGame.gameTime, 1.0f))) : ((isLevelItem && !item.Selectable) ? new Color(116, 116, 116) : Color.White)) * menu.Transition.Transition,
							1, 1
						);
						itemY += GapY;
					}
					
					// The pointer is skipped until the selected box has a non-zero centre. It
					// cycles one shop sprite frame per game frame and slides between the previous
					// and current item.
					if (menu.Id != ID.Credits && menu.Items[menu.selection].Box.ActualCenterPos != Vector2.Zero)
						MaximinusGame.Draw2D.SpriteBatch.Draw(
							Shop.Instance.selectionTex.Layers[MaximinusGame.CurrentFrame % Shop.Instance.selectionTex.Layers.Length].Tex,
							Utils.LerpVector2(menu.Items[menu.previousSelection].Box.ActualCenterPos, menu.Items[menu.selection].Box.ActualCenterPos, menu.selectionChange.Transition),
							null, Color.White, 0.0f, pointerOrigin, pointerScale, SpriteEffects.None, 0
						);
						
					if (menu.Id == ID.Credits)
					{
						MaximinusGame.Draw2D.SpriteBatch.Draw(
							Textures.Sheet.Texture,
							menu.backgroundBox.ActualCenterPos + new Vector2(-2, -2),
							screenCredits,
							Color.Black * menu.Transition.Transition,
							0, new Vector2(screenCredits.Width / 2, screenCredits.Height / 2), 1, SpriteEffects.None, 0
						);
						MaximinusGame.Draw2D.SpriteBatch.Draw(
							Textures.Sheet.Texture,
							menu.backgroundBox.ActualCenterPos,
							screenCredits,
							Color.White * menu.Transition.Transition,
							0, new Vector2(screenCredits.Width / 2, screenCredits.Height / 2), 1, SpriteEffects.None, 0
						);
						
						// The footer sits at the bottom edge of the credits box, lifted by half
						// the height of one of its halves.
						Vector2 pos = menu.backgroundBox.ActualCenterPos + Vector2.UnitY * menu.backgroundBox.InsideSize.Y / 2 - Vector2.UnitY * screenCreditsFooter.Height / 4;
						// The pulse is stretched fivefold around 0.5 and clamped, so it spends
						// most of its time at 0 or 1. For example, 0.6 gives 1.0 and 0.45 gives
						// 0.25.
						float footerRatio = MaximinusGame.PulsingRatioSmooth(MaximinusGame.gameTime, 10);
						footerRatio -= 0.5f;
						footerRatio *= 5;
						footerRatio += 0.5f;
						footerRatio = Utils.clampRatio(footerRatio);
						// The footer sprite holds two stacked halves; the ratio slides the source
						// window from the top half to the bottom half.
						Rectangle sourceRect = new Rectangle(screenCreditsFooter.X, screenCreditsFooter.Y + (int)(screenCreditsFooter.Height * 1.0f / 2 * footerRatio), screenCreditsFooter.Width, screenCreditsFooter.Height / 2);
						
						MaximinusGame.Draw2D.SpriteBatch.Draw(
							Textures.Sheet.Texture,
							pos + new Vector2(-2, -2),
							sourceRect,
							Color.Black * menu.Transition.Transition,
							0, new Vector2(screenCreditsFooter.Width / 2, screenCreditsFooter.Height / 4), 1, SpriteEffects.None, 0
						);
						MaximinusGame.Draw2D.SpriteBatch.Draw(
							Textures.Sheet.Texture,
							pos,
							sourceRect,
							Color.White * menu.Transition.Transition,
							0, new Vector2(screenCreditsFooter.Width / 2, screenCreditsFooter.Height / 4), 1, SpriteEffects.None, 0
						);
					}
				}
			}
			
			// The purchase button follows the main menu or the shop, and it moves to the shop's
			// corner while the shop is on screen.
			if (Statics.input.PadIndexFound && Trial.IsTrialAndCanPurchase(Statics.input.PlayerIndex))
			{
				PurchaseButtonMainMenu.Shown = MainMenu.Transition.Shown || Shop.Instance.Shown;
				if (PurchaseButtonMainMenu.Transition > 0)
				{
					PurchaseButtonMainMenu.Offset = Shop.Instance.Transition > 0 ? new Vector2(389, -409) : Vector2.Zero;
					PurchaseButtonMainMenu.Draw(MaximinusGame.gameTime);
					MaximinusGame.Draw2D.DrawStringWithSelectEffect(PurchaseLabel, PurchaseButtonMainMenu.ActualCenterPos - PurchaseLabelOrigin, Color.Black * PurchaseButtonMainMenu.Transition, Color.White * PurchaseButtonMainMenu.Transition, 1, 1);
				}
			}
		}
	}
}
