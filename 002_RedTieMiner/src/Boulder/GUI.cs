/*
 * Builds and draws the in-game HUD. It covers a money box, controller hint boxes, an oxygen meter,
 * a rate-of-fire bar, a death counter, a tool warning and a nine-slot radial tool menu (the nested
 * ToolList). Each UIBoxBoulder has a Shown flag and fades through its Transition value, which the
 * draw code multiplies into every colour so contents fade with their box. The GUI constructor
 * registers the GUI.Instance singleton, creates the ToolList and fixes textures, and Draw runs
 * each frame with oxygen, money and swim state. ToolList reads purchases from Shop when it opens,
 * turns stick input into a slot, and equips that tool when it closes.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Maximinus;
using MaximinusDataTypes;

namespace Boulder
{
    //Class that holds info about Graphical User Interface
    public class GUI
    {
        /// <summary>
        /// Set by the constructor, so the most recently constructed GUI is the one ToolList.Draw
        /// reads through GUI.Instance.
        /// </summary>
        public static GUI Instance = null;
        /// <summary>
        /// Shared X of the right-hand column; the control hint boxes below sit 77 px apart, from y
        /// 292 down to y 523.
        /// </summary>
        const int BoxCenterX = 1150;

        //UI Buttons & indicators
        public UIBoxBoulder uiBoxMoney, uiBoxDeathCount = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(120, 50), new Point(BoxCenterX, 177), UIBoxBoulder.CenterMode.Center);
        public UIBoxBoulder uiBoxControlsMap = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(120, 50), new Point(BoxCenterX, 292), UIBoxBoulder.CenterMode.Center);
        public UIBoxBoulder uiBoxControlsBag = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(120, 50), new Point(BoxCenterX, 369), UIBoxBoulder.CenterMode.Center);
        public UIBoxBoulder uiBoxControlsX = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(120, 50), new Point(BoxCenterX, 446), UIBoxBoulder.CenterMode.Center);
        public UIBoxBoulder uiBoxControlsB = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(120, 50), new Point(BoxCenterX, 523), UIBoxBoulder.CenterMode.Center);

        /// <summary>
        /// Only 16 px tall because it frames the thin rate-of-fire bar rather than an icon.
        /// </summary>
        public UIBoxBoulder uiBoxRateOfFire = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(120, 16), new Point(BoxCenterX, 583), UIBoxBoulder.CenterMode.Center);
        /// <summary>
        /// Placed at the centre bottom of the screen, under the radial tool menu.
        /// </summary>
        public UIBoxBoulder uiBoxBagIsEmpty = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(260, 50), new Point(640, 630), UIBoxBoulder.CenterMode.Center);
        /// <summary>
        /// Reads Draw2D.ScreenSizePoint during field initialisation, so Draw2D must be ready before
        /// a GUI is constructed; the box sits 150 px below the screen centre.
        /// </summary>
        public UIBoxBoulder uiBoxO2 = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(120, 16), new Point(MaximinusGame.Draw2D.ScreenSizePoint.X / 2, MaximinusGame.Draw2D.ScreenSizePoint.Y / 2 + 150), UIBoxBoulder.CenterMode.Center);
        /// <summary>
        /// Its text is set in the constructor and Draw fills its upper half with icons.
        /// </summary>
        public UIBoxBoulder uiBoxWarningRotation = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(310, 140), new Point(640, 530), UIBoxBoulder.CenterMode.Center);

        //Finishing fields
        Animation2DPlayer rateOfFireAnimPlayer, O2AnimPlayer;
        /// <summary>
        /// One sprite reused as the moving marker on both the oxygen and rate-of-fire bars and as
        /// the per-shot ticks.
        /// </summary>
        Rectangle rateOfFireDelimitor;
        Rectangle warning, skull;
        /// <summary>
        /// Kept as a field and refilled every frame in Draw instead of building a new string per
        /// frame.
        /// </summary>
        StringBuilder moneyString = new StringBuilder(30);

        #region Intro Skip
        public UIBoxBoulder uiBoxSkipIntro = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(150, 50), new Point(BoxCenterX, 600), UIBoxBoulder.CenterMode.Center);
        /// <summary>
        /// Drawn over uiBoxSkipIntro while the intro runs.
        /// </summary>
        private static readonly string SkipIntro = "SKIP";
        #endregion

        // CTOR()
        public GUI()
        {
            // Assigned before ToolList is created, because ToolList.Draw reads
            // GUI.Instance.uiBoxBagIsEmpty.
            Instance = this;
            // The ToolList constructor registers itself as ToolList.Instance; the one created at
            // the end of this constructor replaces it.
            new ToolList();


            //We set the initial texture of some buttons that will change
            uiBoxControlsB.SetTexture(Textures.Sheet.Texture, Rectangle.Empty);
            // The B box starts with an empty tool icon plus the B button glyph;
            // ChangeCurrentTool_OldMenuBag writes the tool icon into entry 0 of this list.
            uiBoxControlsB.TextureListHorizontal.Add(Textures.Sheet.SourceRectangle("buttonB"));

            // The X hint shows the pick icon next to the X glyph.
            uiBoxControlsX.SetTexture(Textures.Sheet.Texture, Tool.PickAxle.iconRect);
            uiBoxControlsX.TextureListHorizontal.Add(Textures.Sheet.SourceRectangle("buttonX"));

            // Reads Shop.Instance, so the Shop must be constructed before the GUI.
            uiBoxControlsBag.SetTexture(Textures.Sheet.Texture, Shop.Instance.bagSourceRect);
            uiBoxControlsBag.TextureListHorizontal.Add(Textures.Sheet.SourceRectangle("buttonRB"));

            uiBoxControlsMap.SetTexture(Textures.Sheet.Texture, Textures.Sheet.SourceRectangle("iconMap"));
            uiBoxControlsMap.TextureListHorizontal.Add(Textures.Sheet.SourceRectangle("buttonLB"));

            //Other coolings
            Animation2D temp = new Animation2D(MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexTools + "RateOfFire").Layers, 0.04998f, true);
            // Both meters share one looping animation loaded from the RateOfFire layered texture;
            // Draw tints and crops each one separately.
            O2AnimPlayer.PlayAnimation(temp);
            rateOfFireAnimPlayer.PlayAnimation(temp);

            // Source rectangle of the small marker drawn at the end of each filled bar.
            rateOfFireDelimitor = Textures.Sheet.SourceRectangle("RateOfFireDelimitor");

            //Box with money
            uiBoxMoney = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(20, 50), new Point(BoxCenterX + uiBoxControlsB.InsideSize.X / 2, 100), UIBoxBoulder.CenterMode.Right);

            //Box with empty bag
            uiBoxBagIsEmpty.SetText(new LineOfText("Your box is empty", true, Color.Black, Color.White));
            // The two leading line breaks push the text into the lower part of the box, leaving
            // the top free for the icons Draw places a quarter of the height above the centre.
            uiBoxWarningRotation.SetText(new LineOfText("\n\nCan not use this tool\nInside the SHOP area", true, Color.Black, Color.White));

            //Textures for warning and skull (current player deaths)
            warning = Textures.Sheet.SourceRectangle("Warning");
            // Drawn inside the death-count box to the left of the number.
            skull = Textures.Sheet.SourceRectangle("Skull");

            //Skip intro box
            uiBoxSkipIntro.SetTexture(Textures.Sheet.Texture, Textures.Sheet.SourceRectangle("buttonB"));
            // The skip box shows the B glyph, followed by an empty second entry.
            uiBoxSkipIntro.TextureListHorizontal.Add(Rectangle.Empty);

            // A second ToolList is created here and becomes ToolList.Instance, the one Draw and
            // the rest of the game use.
            new ToolList();
        }

        /// <summary>
        /// Replaces the tool icon slot of the B hint box with the given sheet rectangle.
        /// </summary>
        public void ChangeCurrentTool_OldMenuBag(Rectangle newToolRect)
        {
            uiBoxControlsB.TextureListHorizontal[0] = newToolRect;
        }

        //Pretty obvious this function...
        public void Draw(float oxygenRemaining, int Money, bool swimTransitionIsShown)
        {
            // During the intro only the skip prompt is drawn; the early return also skips
            // ToolList.Draw.
            if (Level.IsIntro)
            {
                // Visible only while gameplay is updating, so the prompt fades out whenever
                // gameplay is paused.
                uiBoxSkipIntro.Shown = Statics.UpdateGameplay;
                uiBoxSkipIntro.Draw(MaximinusGame.gameTime);
                // The text is offset (-5, -14) from the box centre and its colours are scaled by
                // Transition so it fades with the box.
                MaximinusGame.Draw2D.DrawStringWithSelectEffect(SkipIntro, uiBoxSkipIntro.ActualCenterPos + new Vector2(-5, -14), Color.Black * uiBoxSkipIntro.Transition, Color.White * uiBoxSkipIntro.Transition);
                return;

            }

            //Money (with auto-resize of uiBox)
            uiBoxMoney.Shown = Statics.ShowMoney;
            // Rebuilds the money text in the reused builder, then appends " $".
            Utils.IntToString_NoAlloc(Money, moneyString);
            moneyString.Insert(moneyString.Length, " $");
            Vector2 moneyStringSize = MaximinusGame.Draw2D.Font.MeasureString(moneyString);
            // The box grows 2 px per frame until it is at least 20 px wider than the text, and
            // never shrinks. For example, 60 px of text in a 20 px box needs 80 px, which takes 30
            // frames.
            if (uiBoxMoney.InsideSize.X < moneyStringSize.X + 20)
            {//We should reserve 20 px in the right
                uiBoxMoney.InsideSize = new Point(uiBoxMoney.InsideSize.X + 2, uiBoxMoney.InsideSize.Y);
            }

            // These draws use the Shown flags from earlier frames; the flags assigned further down
            // only affect the next frame's fade.
            uiBoxMoney.Draw(MaximinusGame.gameTime);
            uiBoxControlsX.Draw(MaximinusGame.gameTime);
            uiBoxControlsB.Draw(MaximinusGame.gameTime);
            uiBoxControlsMap.Draw(MaximinusGame.gameTime);
            uiBoxControlsBag.Draw(MaximinusGame.gameTime);
            uiBoxBagIsEmpty.Draw(MaximinusGame.gameTime);
            uiBoxRateOfFire.Draw(MaximinusGame.gameTime);
            uiBoxWarningRotation.Draw(MaximinusGame.gameTime);
            uiBoxDeathCount.Draw(MaximinusGame.gameTime);
            uiBoxO2.Draw(MaximinusGame.gameTime);

            // The money text is centred by subtracting half of its measured size.
            MaximinusGame.Draw2D.DrawStringWithSelectEffect(
                                        moneyString, uiBoxMoney.ActualCenterPos - moneyStringSize / 2,
                                        Color.Black * uiBoxMoney.Transition, Color.White * uiBoxMoney.Transition);

            //Now, shown in extra boxes
            uiBoxControlsX.Shown = Statics.UpdateGameplay || WorldRotator.LaunchRatio < 1;
            uiBoxControlsMap.Shown = uiBoxControlsX.Shown;
            uiBoxControlsBag.Shown = uiBoxControlsX.Shown;
            // The B hint is hidden when no tool is equipped.
            uiBoxControlsB.Shown = uiBoxControlsX.Shown && !(Tool.Current.Id == Tool.ID.None);
            // The rate bar needs a living player, a visible B hint and a tool whose rate of fire
            // is restricted.
            uiBoxRateOfFire.Shown = Statics.mainChar.Alive && uiBoxControlsB.Shown && Tool.Current.rateOfFire.IsRestricted;
            // uiBoxWarningRotation.Shown is assigned later in Draw, so this test sees the warning
            // state from the previous frame.
            uiBoxO2.Shown = Statics.mainChar.Alive && uiBoxControlsX.Shown && swimTransitionIsShown && !uiBoxWarningRotation.Shown;

            //Oxygen meter!
            if (uiBoxO2.Transition > 0)
            {
                // Base blue; below half oxygen the colour pulses toward red.
                Color temp = new Color(0, 148, 255);
                if (oxygenRemaining < 0.5f)
                {
                    temp = Utils.LerpColor(temp, Color.Red, (float)MaximinusGame.PulsingRatio(MaximinusGame.gameTime, 0.5f));
                }
                // oxygenRemaining acts as a 0..1 fraction of the texture width. With a 100 px
                // texture, 0.25 crops the source to 25 px, so only the left part of the bar is
                // drawn.
                int OxygenSpriteWidth = (int)(O2AnimPlayer.Animation.Layers[0].Tex.Width * oxygenRemaining);
                // The marker maths below assumes the bar's left edge lies half the texture width
                // left of the box centre.
                O2AnimPlayer.Draw(MaximinusGame.gameTime, MaximinusGame.Draw2D.SpriteBatch, uiBoxO2.ActualCenterPos,
                                    new Rectangle(0, 0, OxygenSpriteWidth, O2AnimPlayer.Animation.Layers[0].Tex.Height), 1, 0, SpriteEffects.None, 0, temp * uiBoxO2.Transition);

                // A full tank has no marker because the fill reaches the right edge.
                if (oxygenRemaining < 1)
                {//Small white delimitator
                    // The marker sits at left edge plus filled width and is centred on its own
                    // size by subtracting half its width and height.
                    MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture,
                                    uiBoxO2.ActualCenterPos +
                                    Vector2.UnitX * (-O2AnimPlayer.Animation.Layers[0].Tex.Width / 2 + OxygenSpriteWidth) -
                                    new Vector2(rateOfFireDelimitor.Width / 2, rateOfFireDelimitor.Height / 2),
                                    rateOfFireDelimitor,
                                    Color.White * uiBoxO2.Transition);
                }
            }

            #region Bar with Rate of Fire
            // Drawn whenever the box is at least partly faded in, even if it is already hiding.
            if (uiBoxRateOfFire.Transition > 0)
            {
                // Below 1 this ratio signals a recent refused use, so a red flash fills the box
                // interior and pulses toward transparent as the ratio runs out.
                float ratioRedColor = Tool.RateOfFire.LastFailTimeRatio;
                if (ratioRedColor < 1.0f)
                {//Red color effect when player attemps to do something too fast
                    float colorRatio = Utils.PulsingRatio(ratioRedColor, 2.0f);
                    MaximinusGame.Draw2D.SpriteBatch.Draw(MaximinusGame.Draw2D.BlankTex,
                                                    new Rectangle((int)(uiBoxRateOfFire.ActualCenterPos.X - uiBoxRateOfFire.InsideSize.X / 2),
                                                        (int)(uiBoxRateOfFire.ActualCenterPos.Y - uiBoxRateOfFire.InsideSize.Y / 2),
                                                        uiBoxRateOfFire.InsideSize.X,
                                                        uiBoxRateOfFire.InsideSize.Y),
                                                    Utils.LerpColor(Color.Red, Color.Transparent, colorRatio));
                }
                //Positive progress bar with tool rate of fire
                int SpriteWidth = (int)(rateOfFireAnimPlayer.Animation.Layers[0].Tex.Width * Tool.Current.rateOfFire.RatioCurrent);
                // The fill is gold while the tool can fire and red while it cannot; its width is
                // RatioCurrent of the texture width.
                rateOfFireAnimPlayer.Draw(MaximinusGame.gameTime, MaximinusGame.Draw2D.SpriteBatch, uiBoxRateOfFire.ActualCenterPos,
                        new Rectangle(0, 0, SpriteWidth, rateOfFireAnimPlayer.Animation.Layers[0].Tex.Height),
                        1, 0, SpriteEffects.None, 0, (Tool.Current.rateOfFire.CanShoot(false) ? new Color(255, 195, 0) : Color.Red) * uiBoxRateOfFire.Transition);
                
                //Moving vertical variable delimitator
                if (Tool.Current.rateOfFire.RatioCurrent < 1)
                {//Small white delimitator
                    // Same marker placement as on the oxygen bar, using the rate-of-fire fill
                    // width.
                    MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture,
                                    uiBoxRateOfFire.ActualCenterPos +
                                    Vector2.UnitX * (-rateOfFireAnimPlayer.Animation.Layers[0].Tex.Width / 2 + SpriteWidth) -
                                    new Vector2(rateOfFireDelimitor.Width / 2, rateOfFireDelimitor.Height / 2),
                                    rateOfFireDelimitor,
                                    Color.White * uiBoxRateOfFire.Transition);
                }

                //Ureful delimitators, to see how much your consumption of ammo will be
                if(Tool.Current.rateOfFire.RatioNeededByShot > 10.0f / 100.0f && Tool.Current.rateOfFire.RatioNeededByShot <= 50.0f / 100.0f)
                {//We shall try putting the lines only when the player could shot quite a bit times
                    // Ticks are spaced one shot's cost apart, stepping left from the current fill
                    // edge. They are drawn only when a shot costs more than 10% and at most 50% of
                    // the bar, so a full bar never gets more than nine ticks.
                    int SpriteWidth2 = (int)(rateOfFireAnimPlayer.Animation.Layers[0].Tex.Width * Tool.Current.rateOfFire.RatioNeededByShot);

                    // Each tick is 5 px wide and as tall as the bar; the first one marks where the
                    // fill will be after the next shot.
                    Rectangle delimitatorRect = new Rectangle((int)(uiBoxRateOfFire.ActualCenterPos.X - rateOfFireAnimPlayer.Animation.Layers[0].Tex.Width / 2 + SpriteWidth) - SpriteWidth2,
                                                                (int)(uiBoxRateOfFire.ActualCenterPos.Y - rateOfFireAnimPlayer.Animation.Layers[0].Tex.Height / 2),
                                                                5, rateOfFireAnimPlayer.Animation.Layers[0].Tex.Height);
                    // Stops at the left edge. With a 100 px bar filled to 80 px and a cost of 25
                    // px, ticks land at 55, 30 and 5 px; the next one, at -20 px, ends the loop.
                    while (delimitatorRect.X > uiBoxRateOfFire.ActualCenterPos.X - rateOfFireAnimPlayer.Animation.Layers[0].Tex.Width / 2)
                    {
                        MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture,
                                                        delimitatorRect,
                                                        rateOfFireDelimitor,
                                                        Color.White * uiBoxRateOfFire.Transition);
                        delimitatorRect.X -= SpriteWidth2;
                    }
                }
            }
            #endregion

            #region Box with death count
            // The death counter follows the same visibility as the other hint boxes.
            uiBoxDeathCount.Shown = uiBoxControlsX.Shown;
            if (uiBoxDeathCount.Transition > 0)
            {
                // This has hysteresis: the box grows 2 px per frame while it is narrower than text
                // + 60 px and shrinks when it is at least text + 70 px wide. For text 50 px wide
                // it settles anywhere from 110 to 119 px.
                if (uiBoxDeathCount.InsideSize.X < Level.Instance.DeathCountSize.X + 40 + 20)
                {
                    uiBoxDeathCount.InsideSize = new Point(uiBoxDeathCount.InsideSize.X + 2, uiBoxDeathCount.InsideSize.Y);
                }
                else if (uiBoxDeathCount.InsideSize.X >= Level.Instance.DeathCountSize.X + 40 + 20 + 10)
                {
                    uiBoxDeathCount.InsideSize = new Point(uiBoxDeathCount.InsideSize.X - 2, uiBoxDeathCount.InsideSize.Y);
                }

                // The skull is centred 25 px inside the box's left edge, in the space the extra
                // width reserves.
                MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, uiBoxDeathCount.ActualCenterPos + new Vector2(-uiBoxDeathCount.InsideSize.X / 2 + 25, 0),
                                                skull, Color.White * uiBoxDeathCount.Transition, 0, new Vector2(skull.Width / 2, skull.Height / 2),
                                                1, SpriteEffects.None, 0);

                // DeathCountString and DeathCountSize come from Level.Instance, so Level must
                // exist once gameplay HUD drawing starts.
                MaximinusGame.Draw2D.DrawStringWithSelectEffect(Level.Instance.DeathCountString, uiBoxDeathCount.ActualCenterPos - Level.Instance.DeathCountSize / 2,
                                        Color.Black * uiBoxDeathCount.Transition, Color.White * uiBoxDeathCount.Transition);
            }
            #endregion
            
            // Shown only while the tool menu is open and no tool has been bought.
            uiBoxBagIsEmpty.Shown = ToolList.Instance.Shown && !ToolList.Instance.AnyToolAvailable;

            // The warning needs a living player, WarningRatio < 1, a menu that is not blocking
            // gameplay, and the world rotator as the current tool.
            uiBoxWarningRotation.Shown = Statics.mainChar.Alive && WorldRotator.WarningRatio < 1.0f && ToolList.Instance.UpdateGameplay && (Tool.Current.Id == Tool.ID.WorldRotator);
            if (uiBoxWarningRotation.Transition > 0)
            {
                float posX = uiBoxWarningRotation.ActualCenterPos.X;
                // Icons go a quarter of the box height above the centre, in the space the text's
                // leading line breaks leave empty.
                float posY = uiBoxWarningRotation.ActualCenterPos.Y - uiBoxWarningRotation.InsideSize.Y / 4;
                Color color = Color.White * uiBoxWarningRotation.Transition;

                //Here, we only want to make a light warning effect, and then see the picture of start+shop in the middle of it
                MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture,
                                                new Vector2(posX - uiBoxWarningRotation.InsideSize.X / 4, posY),
                                                Tool.Tools[(int)Tool.ID.WorldRotator].iconRect,
                                                color, 0, Vector2.One * Shop.IconSize.X / 2, 1, SpriteEffects.None, 0);
                // The warning sign sits in the middle, and its alpha of 1 minus the squared pulse
                // makes it blink while WarningRatio advances. The rotator icon goes a quarter
                // width to the left.
                MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture,
                                                new Vector2(posX, posY),
                                                warning,
                                                Color.White * (1 - (float)Math.Pow(Utils.PulsingRatio(WorldRotator.WarningRatio, 8.5f), 2)), 0, Vector2.One * warning.Width / 2,
                                                1, SpriteEffects.None, 0);

                // The start/shop picture is drawn at twice its size, a quarter of the box width to
                // the right of the sign.
                MaximinusGame.Draw2D.SpriteBatch.Draw(StartShopPos.StartPos.Tex,
                                                new Vector2(posX + uiBoxWarningRotation.InsideSize.X / 4, posY),
                                                null,
                                                color, 0f, Vector2.One * StartShopPos.StartPos.Tex.Width / 2,
                                                2, SpriteEffects.None, 0);
            }


            //Bag/Inventory code is in this other class (since it's quite an entity, I prefer to separate it)
            ToolList.Instance.Draw();
        }

        /// <summary>
        /// Radial menu of nine tool slots indexed by Tool.ID: slot 0 in the centre and slots 1-8 in
        /// a ring. Its Transition drives the fade, scale and icon movement, and closing it equips
        /// the highlighted tool.
        /// </summary>
        public class ToolList : ObjDrawUpdateWithTransition
        {
            /// <summary>
            /// Icons sit on a ring of 0.7 × Radius = 140 px, stick travel reaches 0.72 × Radius =
            /// 144 px, and a selector closer than 66 px to the centre picks slot 0.
            /// </summary>
            const float Radius = 200, thresholdZero = 66;

            /// <summary>
            /// Set by the constructor; the last constructed menu is the active one.
            /// </summary>
            public static ToolList Instance = null;

            //Whole system Position
            Vector2 pos;

            /// <summary>
            /// Refilled from Shop purchases each time the menu opens.
            /// </summary>
            bool[] available = new bool[9];
            /// <summary>
            /// Slot i uses two layers: 2i for the lens and 2i + 1 for its outline.
            /// </summary>
            TextureLayered Tex = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexTools + "ToolList");
            /// <summary>
            /// Per-slot fades that light up and redden the currently selected slot.
            /// </summary>
            ObjDrawUpdateWithTransition[] IsSelected = new ObjDrawUpdateWithTransition[9];
            /// <summary>
            /// Index 0-8; written by HandleInput and read by Draw and OnHide.
            /// </summary>
            int selection;

            readonly Vector2 origin;
            /// <summary>
            /// Open time in seconds, used to ignore input for 0.25 s after opening.
            /// </summary>
            double startTime;
            readonly Vector2[] itemPos = new Vector2[9];

            /// <summary>
            /// Runs for 0.6 s after a tool is equipped and keeps UpdateGameplay false during that
            /// time.
            /// </summary>
            public Timer highlightSelected;

            public bool AnyToolAvailable;

            public ToolList()
                : base(0.3f, false, true, false)
            {
                Instance = this;

                // Slot i ≥ 1 lies at angle π/4·(i−3), so slot 3 is at angle 0 and slot 5 at π/2;
                // slot 0 is only nudged 4 px up.
                for (int i = 0; i < 9; ++i)
                {
                    IsSelected[i] = new ObjDrawUpdateWithTransition(0.2f);
                    itemPos[i] = MaximinusGame.Draw2D.ScreenSize / 2;
                    if (i == 0)
                    {
                        itemPos[i] -= Vector2.UnitY * 4;
                    }
                    else
                    {
                        double alpha = MathHelper.PiOver4 * (i - 3);
                        itemPos[i] += MyMath.VectorNormFromAngleRad(alpha) * Radius * 0.7f;
                    }
                }

                // All layers are drawn about this centre, taken from layer 0.
                origin = new Vector2(Tex.Layers[0].Tex.Width / 2, Tex.Layers[0].Tex.Height / 2);

                highlightSelected = new Timer();
                AnyToolAvailable = false;
            }

            /// <summary>
            /// highlightBlend runs 0→1 across the highlight timer, and the timer is stopped on the
            /// frame it reaches 1.
            /// </summary>
            public void Draw()
            {
                float highlightBlend = 0;
                if (highlightSelected.Started)
                {
                    highlightBlend = (float)highlightSelected.ElapsedRatio(MaximinusGame.gameTime);
                    if (highlightBlend >= 1)
                    {
                        highlightSelected.Stop();
                    }
                }

                float fadeOutBlend = 1;
                if (highlightBlend > 0.8f)
                {
                    // Over the last 20% of the highlight the chosen slot fades out, e.g. a blend
                    // of 0.9 gives 0.5.
                    fadeOutBlend = 1 - (highlightBlend - 0.8f) / 0.2f;
                }

                // Leaves early only on the frame the highlight completes while the menu is fully
                // hidden; otherwise a hidden menu still runs the loop, with most colours scaled to
                // zero by Transition.
                if ((Transition == 0)
                && (highlightBlend == 1))
                    return;

                if (GUI.Instance.uiBoxBagIsEmpty.Transition == 0)
                {
                    // The screen darkens only in the second half of the fade (2T − 1), and not at
                    // all while the empty-bag message is showing.
                    MaximinusGame.Draw2D.FullScreenOverlay(Color.Black * 0.6f * Utils.clampRatio(Transition * 2 - 1));
                }

                // Iterates backwards so the centre slot 0 is drawn last, on top of the ring.
                for (int i = available.Length - 1; i >= 0; --i)
                {
                    if (available[i])
                    {
                        // Only available slots change their selection fade; the others keep the
                        // reset from OnShown.
                        IsSelected[i].Shown = (i == selection);
                    }

                    // During the post-close highlight the chosen slot keeps full scale and
                    // position and fades by fadeOutBlend instead of Transition.
                    bool use = (highlightBlend > 0) && (i == selection);
                    // The square root makes the ring grow quickly: at T = 0.25 the scale is
                    // already 0.5.
                    float scaleItem = use ? 1.0f : (float)Math.Sqrt(Transition);
                    // Lens opacity goes from 0.45 to 1 as the slot becomes selected, then is cut
                    // by 10%.
                    Color color = Color.White * MathHelper.Lerp(0.45f, 1, IsSelected[i].Transition);
                    color *= 0.9f; //Reducing opacity of lens
                    color *= use ? fadeOutBlend : Transition;

                    Color colorOnlyBlack = Color.Black * 0.9f * Transition;

                    //------------Drawing stuff--------------//
                    MaximinusGame.Draw2D.SpriteBatch.Draw(Tex.Layers[2 * i].Tex,
                                        MaximinusGame.Draw2D.ScreenSize / 2,
                                        null,
                                        available[i] ?
                                            color :
                                            colorOnlyBlack,
                                        0, origin, scaleItem,
                                        SpriteEffects.None, 0);

                    // While highlighted the outline pulses between black and red; otherwise it
                    // moves from white (or black if unavailable) toward red as the slot's
                    // selection fade rises.
                    MaximinusGame.Draw2D.SpriteBatch.Draw(Tex.Layers[2 * i + 1].Tex,
                                        MaximinusGame.Draw2D.ScreenSize / 2,
                                        null,
                                        use ? Utils.LerpColor(Color.Black, Color.Red, Utils.SmoothStep(Utils.PulsingRatio(highlightSelected, 3.05f))) * fadeOutBlend
                                              :
                                             Utils.LerpColor(available[i] ? Color.White * Transition : colorOnlyBlack,
                                                        Color.Red * Transition, IsSelected[i].Transition),
                                        0, origin, scaleItem,
                                        SpriteEffects.None, 0);

                    // Icons travel from the screen centre to their ring spot as Transition rises;
                    // unbought slots show no icon.
                    MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture,
                                        Utils.LerpVector2(MaximinusGame.Draw2D.ScreenSize / 2, itemPos[i], use ? 1 : Transition),
                                        Tool.Tools[i].iconRect,
                                        available[i] ? Color.White * (use ? fadeOutBlend : Transition) : Color.Transparent, 0,
                                        Vector2.One * Tool.Tools[i].iconRect.Width / 2, 1,
                                        SpriteEffects.None, 0);
                }

                if (Instance.AnyToolAvailable)
                {
                    // The selection ring follows the stick offset pos and cycles its frames by the
                    // game's frame counter.
                    MaximinusGame.Draw2D.SpriteBatch.Draw(Shop.Instance.selectionTex.Layers[MaximinusGame.CurrentFrame % Shop.Instance.selectionTex.Layers.Length].Tex,
                                MaximinusGame.Draw2D.ScreenSize / 2 + pos,
                                null,
                                Shop.selectionColor * Transition, 0f,
                                Vector2.One * (Shop.Instance.selectionTex.Layers[0].Tex.Width / 2),
                                1, SpriteEffects.None, 0);
                }
            }

            /// <summary>
            /// Each opening resets the selector to the centre and rebuilds availability for ids 0-8
            /// from Shop.IsBought. AnyToolAvailable becomes true if any of them is bought.
            /// </summary>
            protected override void OnShown()
            {
                base.OnShown();
                pos = Vector2.Zero;
                selection = 0;

                AnyToolAvailable = false;
                for (int i = 0; i < available.Length; ++i)
                {
                    available[i] = (Shop.Instance.IsBought((Tool.ID)i));
                    IsSelected[i].ForceResetWithoutTransition(false);
                    if (available[i])
                    {
                        AnyToolAvailable = true;
                    }
                }

                startTime = MaximinusGame.gameTime.TotalGameTime.TotalSeconds;
                // Stopped so a highlight left over from the previous close cannot block input or
                // draw.
                highlightSelected.Stop();
            }

            /// <summary>
            /// Closing equips the selected tool only if it is bought, then starts the 0.6 s
            /// highlight; an unbought selection changes nothing.
            /// </summary>
            protected override void OnHide()
            {
                base.OnHide();

                if (available[selection])
                {
                    Tool.ChangeTool((Tool.ID)selection);
                    highlightSelected.Reset(MaximinusGame.gameTime, 0.6f);
                }
            }

            /// <summary>
            /// Gameplay stays blocked while the menu is visible or fading out and while the
            /// post-equip highlight runs.
            /// </summary>
            public bool UpdateGameplay
            {
                get
                {
                    if (Transition > 0)
                    {
                        return false;
                    }

                    if (highlightSelected.Started)
                    {
                        return false;
                    }

                    return true;
                }
            }

            //Select item, a little confusing maybe
            public void HandleInput(Vector2 direction)
            {
                // Input is ignored until 0.25 s after opening and whenever the menu is hidden.
                if ((Timer.Ratio(MaximinusGame.gameTime, startTime, 0.25) < 1) || !Shown)
                {
                    return;
                }
                // Y is negated to turn the stick's up-positive Y into screen coordinates; pos then
                // eases 20% per call toward that target, at most 144 px from the centre.
                pos = Utils.LerpVector2(pos, direction * new Vector2(1, -1) * Radius * 0.9f * 0.8f, 0.2f);

                if (pos.Length() < thresholdZero)
                {
                    selection = 0;
                    return;
                }

                const float pi_over_4 = MathHelper.PiOver4;

                // The angle is shifted by half a sector (π/8) plus π/2, wrapped into one turn and
                // split into 45° sectors 0-7; adding 1 gives slots 1-8. At angle 0: (π/8 +
                // π/2)/(π/4) = 2.5, which truncates to 2 and gives slot 3, the slot placed at
                // angle 0.
                double angle = MyMath.AngleRadFromVectorNorm(Vector2.Normalize(pos));
                angle += Math.PI / 8;
                angle += pi_over_4 * 2;
                angle = Utils.AngleRadInTwoPiRange(angle);
                angle /= pi_over_4;

                selection = (int)angle + 1;
            }
        }
    }
}
