/*
 * Runs a modal panel with two modes: a shop that buys tools, and a bag that equips owned tools.
 * The panel has two 3x3 grids of item slots, the left one for the bag and the right one for the
 * shop. The base class's Transition (0 hidden, 1 fully open) drives everything. Update grows the
 * background box and shows the child boxes once Transition reaches boxTransTime. Draw paints
 * icons, the animated selection cursor, the description and a floating cost label. Ownership lives
 * in the Shown flag of IsBoughtData, and the transition of that same object slides a bought icon
 * from the shop grid to the bag grid. Enable sets the mode and opens the panel. The two
 * HandleInput overloads buy, equip and close the panel, or move the selection. ChangeSelection
 * hides the description so that Update can rebuild it.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Maximinus;
using MaximinusDataTypes;

namespace Boulder
{
    /// <summary>
    /// Single shop panel, opened and closed through the base Shown flag. The base transition time
    /// is boxTransTime*1.5, which is 0.45 s.
    /// </summary>
    public class Shop : Maximinus.ObjDrawUpdateWithTransition
    {
        /// <summary>
        /// Set by the constructor. A second construction throws.
        /// </summary>
        public static Shop Instance=null;
        /// <summary>
        /// Serves two purposes: it is the transition time of every child box, and it is the panel
        /// Transition threshold at which the child boxes become shown.
        /// </summary>
        private const float boxTransTime=0.3f;
        /// <summary>
        /// Size of the background box when Transition is just above zero. Update grows it from here
        /// toward MaxSizeRuntime.
        /// </summary>
        private static readonly Point MinSize=new Point(20, 20);
        private static readonly Point pos=new Point(640, 420);
        public static readonly Color selectionColor=new Color(190, 0, 0);
        public static readonly Point IconSize=new Point(50, 50);
        /// <summary>
        /// Index 0 is the bag label, 1 the shop label, 2 the control text for shop mode and 3 the
        /// control text for bag mode.
        /// </summary>
        private static readonly string[] names=new string[]
        {
           @"          BOX",
           "SHOP",
           "      BUY                              CLOSE",
           "   EQUIP"
        };
        private static readonly LineOfText lineControlsShop=new LineOfText(names[2], true, Color.Black, Color.White);
        private static readonly LineOfText lineControlsBag=new LineOfText(names[3], true, Color.Black, Color.White);
        private const int GapBetweenBoxes=100;
        public enum Mode
        {
            Shop,
            Bag
        }
        private Mode mode;
        private UIBoxBoulder backgroundBox;
        private UIBoxBoulder boxControls;
        /// <summary>
        /// Drawn only in shop mode. This list holds the bag label, shop label, controls box, info
        /// box and the initially empty tall box.
        /// </summary>
        private List<UIBoxBoulder> boxesNonItems;
        /// <summary>
        /// Drawn in bag mode and shifted by Offset when the mode changes. It holds the bag label,
        /// the controls box and the nine left-grid item boxes.
        /// </summary>
        private List<UIBoxBoulder> boxesInBothBagAndShop;
        private Rectangle backgroundSourceRectShop;
        private Rectangle backgroundSourceRectBag;
        /// <summary>
        /// Overlay drawn on icons of tools that are locked in trial.
        /// </summary>
        private Rectangle NotInTrial;
        /// <summary>
        /// Only used for bag mode
        /// </summary>
        public Rectangle bagSourceRect;
        public Mode CurrentMode { get { return mode; } }
        /// <summary>
        /// Centres of the two grids: index 0 is the left (bag) grid and index 1 the right (shop)
        /// grid.
        /// </summary>
        private Point[] centers;
        /// <summary>
        /// Indexed as [grid, slot]. Slot j sits in row j/3 and column j%3 of its grid.
        /// </summary>
        private UIBoxBoulder[,] boxesItems;
        private readonly Point MaxSize=new Point(1040, 530); //Makes grid of 3 x 3 (100 px gap between boxes), assuming each box is 50 px and we have 2 boxes on each grid line
        /// <summary>
        /// Bag mode keeps the height but narrows the width to 370. The trailing return only
        /// satisfies the compiler for values outside the enum.
        /// </summary>
        private Point MaxSizeRuntime
        {
            get
            {
                switch (mode)
                {
                    case Mode.Shop: return MaxSize;
                    case Mode.Bag: return new Point(370, MaxSize.Y);
                }
                return MaxSize;
            }
        }
        /// <summary>
        /// One entry per tool slot. Shown true means the tool is owned. Its 0.5 s Transition moves
        /// the icon from the shop slot to the bag slot.
        /// </summary>
        private ObjDrawUpdateWithTransition[] IsBoughtData;
        /// <summary>
        /// Slot 0 to 8, also cast directly to Tool.ID and used to index Tool.Tools.
        /// </summary>
        private int selection;
        private int previousSelection;
        /// <summary>
        /// Restarted with 0.2 s on every selection change. The cursor slides while it runs, and
        /// stick input is ignored until it finishes.
        /// </summary>
        private Timer selectionChange;
        /// <summary>
        /// Runs for 1 s after a failed purchase and makes the first description line pulse. A
        /// non-zero selection move stops it.
        /// </summary>
        private Timer justTriedToBuyFail;
        /// <summary>
        /// Runs for 1 s after a purchase, during which the cost label is drawn.
        /// </summary>
        private Timer justTriedToBuySuccess;
        /// <summary>
        /// Null in bag mode and for owned tools. Otherwise Update and Draw read elements 0 and 1.
        /// </summary>
        private string[] Description; //Split in two
        private Vector2 boxInfoPos;
        private Vector2 descriptionPosLine1;
        private Vector2 descriptionPosLine2;
        /// <summary>
        /// Rebuilt in place on each purchase. For example, a price of 150 becomes "- 150 $".
        /// </summary>
        private readonly StringBuilder lastPurchase=new StringBuilder(10);  //- ### $
        private readonly string preLastPurchase="- ";
        private readonly string postLastPurchase=" $";
        private readonly string NotAvailableInTrialString=" ONLY IN FULL VERSION";
        /// <summary>
        /// Fades the description over 0.1 s. ChangeSelection hides it, and Update shows it again
        /// once it has fully faded out.
        /// </summary>
        private ObjDrawUpdateWithTransition descriptionChange;
        //
        private int lastPurchaseID; //Index of last purchased item, used in the box mode
        /// <summary>
        /// Only used for shop... bag mode has its own selection texture on box
        /// </summary>
        public TextureLayered selectionTex;
        /// <summary>
        /// Builds all boxes once, with fixed layout around pos (640,420) and MaxSize (1040,530).
        /// The child boxes start hidden and animate out from a grid centre.
        /// </summary>
        public Shop() : base(boxTransTime*1.5f, false, true, false)
        {
            if (Instance!=null)
                throw new Exception("only one instance supported");
            else
                Instance=this;
            backgroundSourceRectShop=Textures.Sheet2.SourceRectangle("shopButtonsShop");
            backgroundSourceRectBag=Textures.Sheet2.SourceRectangle("shopButtonsBag");
            NotInTrial=Textures.Sheet.SourceRectangle("NotInTrial");
            backgroundBox=new UIBoxBoulder(UIBoxBoulder.ID.Opaque1, MinSize, pos, UIBoxBoulder.CenterMode.Center);
            boxesNonItems=new List<UIBoxBoulder>();
            boxesInBothBagAndShop=new List<UIBoxBoulder>();
            Point GapsizeAroundButton=new Point(GapBetweenBoxes, 50);
            UIBoxBoulder tempBox;
            // 420 - 530/2 + 55 = 210, the y position of the bag and shop label boxes above the
            // grids.
            int verticalOffsetFromBoxMiddleToGrid=pos.Y-MaxSize.Y/2+55;
            // Each grid centre is a quarter of MaxSize.X (260 px) left or right of the background
            // centre and 20 px above it. With the centre at (640,420), this gives (380,400) and
            // (900,400).
            centers=new Point[2]
            {
                  Utils.Vec2ToPoint(backgroundBox.ActualCenterPos+Vector2.UnitY*-20+Vector2.UnitX*(MaxSize.X/4)*-1), //Two containers
                  Utils.Vec2ToPoint(backgroundBox.ActualCenterPos+Vector2.UnitY*-20+Vector2.UnitX*(MaxSize.X/4)*+1)
            };
            //Inventory
            bagSourceRect=Textures.Sheet.SourceRectangle("iconBag");
            // The bag label is 130 wide, at x = 640 - 260 = 380, y = 210. It animates out from the
            // left grid centre.
            tempBox=new UIBoxBoulder(UIBoxBoulder.ID.Transparent1,
                new Point(GapsizeAroundButton.X+30, GapsizeAroundButton.Y),  //Smaller, aligned to the other box left border
                new Point(pos.X-MaxSize.X/4, verticalOffsetFromBoxMiddleToGrid),
                centers[0], true, false, boxTransTime);  //Hide
            tempBox.SetText(new LineOfText(names[0], true, Color.Black, Color.White));
            tempBox.SetTexture(Textures.Sheet.Texture, bagSourceRect);
            tempBox.TextureListHorizontal.Add(Rectangle.Empty); //The boxes needs two images, so it wont crash trying to read the size if we specify only one
            boxesNonItems.Add(tempBox);
            boxesInBothBagAndShop.Add(tempBox);
            //Shop stuff
            tempBox=new UIBoxBoulder(UIBoxBoulder.ID.Transparent1,
                GapsizeAroundButton, //Smaller, aligned to the other box left border
                new Point(pos.X+MaxSize.X/4, verticalOffsetFromBoxMiddleToGrid), //End pos... (works with extents too)
                centers[1], true, false, boxTransTime);  //Hide
            tempBox.SetText(new LineOfText(names[1], true, Color.Black, Color.White));
            boxesNonItems.Add(tempBox);
            //
            boxControls=new UIBoxBoulder(UIBoxBoulder.ID.Transparent1,
                new Point(400, GapsizeAroundButton.Y),   //400 seems to be the same size as the box of 9 boxes + border
                new Point(pos.X-MaxSize.X/4, pos.Y+MaxSize.Y/2-45/*offset*/ -6/*size*/ -10/*v offset*/), Point.Zero, true, false, boxTransTime);
            boxesNonItems.Add(boxControls);
            boxesInBothBagAndShop.Add(boxControls);
            // (900, 611): the centre of the description text, under the right grid.
            boxInfoPos=new Vector2(pos.X+MaxSize.X/4, pos.Y+MaxSize.Y/2-45/*offset*/ -19/*box size with text*/ -10/*v offset*/);
            // The info box animates out from a point 82 percent of the way from the left grid
            // centre to the right one.
            tempBox=new UIBoxBoulder(UIBoxBoulder.ID.Transparent1,
                new Point(300, GapsizeAroundButton.Y*3/2),
                Utils.Vec2ToPoint(boxInfoPos), Utils.LerpPoint(centers[0], centers[1], 0.82f), true, false, boxTransTime);  //Hide
            boxesNonItems.Add(tempBox);
            // Zero width with a height of 212 (530*2/5), centred on pos.
            boxesNonItems.Add(new UIBoxBoulder(UIBoxBoulder.ID.Transparent1,
                new Point(0/*Empty initially*/, MaxSize.Y*2/5),  //Bigger -> seems to fit the other 9 buttons box
                pos, true, false, boxTransTime));  //Hide
            boxesItems=new UIBoxBoulder[2, 9];
            for (int i=0; i<2; i++)
                for (int j=0; j<9; j++)
                {
                    // Offset from the grid centre is ((j%3)-1)*100 in x and ((j/3)-1)*100 in y.
                    // For example, j=0 gives (-100,-100), j=4 gives (0,0) and j=5 gives (+100,0).
                    var pivot=Vector2.UnitX*((j%3)-1)*100+Vector2.UnitY*((j/3)-1)*100+Utils.PointToVec2(centers[i]);
                    boxesItems[i, j]=new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, IconSize, Utils.Vec2ToPoint(pivot), centers[i], true, false, boxTransTime);
                    // Only the bag grid moves with the bag offset.
                    if (i==0) boxesInBothBagAndShop.Add(boxesItems[i, j]);
                }
            IsBoughtData=new ObjDrawUpdateWithTransition[9];
            for (var i=0; i<9; i++)
                IsBoughtData[i]=new ObjDrawUpdateWithTransition(0.5f, false, true, false);
            selectionTex=MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexTools+"toolSelection");
            selectionChange=new Timer();
            descriptionChange=new ObjDrawUpdateWithTransition(0.1f, false, true, false);
            justTriedToBuyFail=new Timer();
            justTriedToBuySuccess=new Timer();
        }
        /// <summary>
        /// Clears all ownership at once, with no slide animation.
        /// </summary>
        public void ResetIsBought()
        {
            foreach (var e in IsBoughtData)
                e.ForceResetWithoutTransition(false);
        }
        /// <summary>
        /// Sets the mode before Shown because OnShown branches on mode.
        /// </summary>
        public void Enable(Mode mode)
        {
            this.mode=mode;
            Shown=true;
        }
        protected override void OnShown()
        {
            // Purchases are tracked for each visit, so closing equips only a tool bought during
            // this visit.
            lastPurchaseID=-1; //Index of last purchased item, used in the box mode
            switch (mode)
            {
                case Mode.Shop:
                    //Liberate whats available
                    selection=0;
                    while (selection<8 && IsBought((Tool.ID)selection)) selection++; //Jump over owned tools
                    // With offset 0, previousSelection equals selection, so the cursor does not
                    // slide. The timer restarts and the description is hidden.
                    ChangeSelection(0);
                    foreach (var e in boxesInBothBagAndShop) //Closes bag
                        e.Offset=Vector2.Zero;
                    boxControls.SetText(lineControlsShop);
                    boxControls.SetTexture(Textures.Sheet2.Texture, backgroundSourceRectShop);
                    // Restores the width after SetTexture has changed it.
                    boxControls.InsideSize=new Point(400, boxControls.InsideSize.Y); //Width gets broken by texture
                    boxControls.screenCenterPosStartAnim=Utils.PointToVec2(Utils.LerpPoint(centers[0], centers[1], 0.33f));
                    break;
                case Mode.Bag:
                    foreach (var e in boxesInBothBagAndShop) //Opens bag
                        e.Offset=new Vector2((float)MaxSize.X/4, 0);  //Adjusts to half way position
                    boxControls.SetText(lineControlsBag);
                    boxControls.SetTexture(Textures.Sheet2.Texture, backgroundSourceRectBag);
                    boxControls.InsideSize=new Point(250, boxControls.InsideSize.Y);  //Width gets broken by texture
                    boxControls.screenCenterPosStartAnim=Utils.PointToVec2(centers[0]);
                    // The cursor starts on the equipped tool's slot. The tool ID doubles as the
                    // slot index.
                    switch (Tool.Current.Id)
                    {
                        //Middle of the grid if no item or the pick axle is equiped
                        case Tool.ID.None: case Tool.ID.PickAxle: selection=4; break;
                        default: selection=(int)Tool.Current.Id; break;
                    }
                    break;
            }
        }
        /// <summary>
        /// Does nothing while the panel is fully hidden.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (Transition==0) //Not happening
                return;
            //Boxes
            backgroundBox.Shown=Transition>0;
            if (Transition>0) //Basically makes the box hidden afterwards (avoids access to empty texture data
                backgroundBox.InsideSize=Utils.LerpPoint(MinSize, MaxSizeRuntime, (float)Math.Pow(Transition, 0.6f));
            foreach (var e in boxesNonItems)
                e.Shown=Shown && Transition>=boxTransTime; //Fully opaque when container is ready
            foreach (var e in boxesItems)
                e.Shown=Shown && Transition>=boxTransTime;
            // The description is rebuilt only when the panel is fully open and the previous text
            // has faded to zero, so a new selection fades out the old text before showing the new
            // one.
            if (Transition==1 && descriptionChange.Transition==0) //Fully opened and no current info showing
            {
                //Update description, only in shop mode...
                if (mode==Mode.Shop && !IsBought((Tool.ID)selection))
                {
                    Description=Utils.splitString(Tool.Tools[selection].Description, Utils.newLineChar);
                    descriptionPosLine1=boxInfoPos-MaximinusGame.Draw2D.Font.MeasureString(Description[0])/2-Vector2.UnitY*MaximinusGame.Draw2D.Font.LineSpacing/2;
                    descriptionPosLine2=boxInfoPos-MaximinusGame.Draw2D.Font.MeasureString(Description[1])/2+Vector2.UnitY*MaximinusGame.Draw2D.Font.LineSpacing/2;
                }
                else Description=null;
                descriptionChange.Shown=true;
            }
            else if (Transition!=1) //Pop description out ASAP
                descriptionChange.Shown=false;
        }
        public override void Draw(GameTime gameTime)
        {
            // Icons and cursor share the fade of the first child box, so they appear with the
            // boxes rather than with the background.
            float baseTransition=boxesNonItems[0].Transition;
            if (Transition==0)
                return;
            backgroundBox.Draw(gameTime);
            switch (mode)
            {
                case Mode.Shop:
                    //Draw stuff
                    foreach (var e in boxesNonItems)
                        e.Draw(gameTime);
                    foreach (var e in boxesItems)
                        e.Draw(gameTime);
                    break;
                case Mode.Bag:
                    foreach (var e in boxesInBothBagAndShop)
                        e.Draw(gameTime);
                    break;
            }
            //Items
            var baseColor=Color.White*baseTransition;
            for (var i=0; i<9; i++)
            {
                var transCurr=IsBoughtData[i].Transition;
                // In shop mode every icon is drawn. In bag mode only icons whose ownership
                // transition has finished are drawn.
                var skipPurchase=mode==Mode.Shop||transCurr==1;
                var toolAvailableToBuy=CanBuy((Tool.ID)i);
                var toolNotAvailableInTrial=Trial.IsTrial && !Main.IsAvailableInTrial(i);
                if (skipPurchase)
                {
                    // Smoothly moves from the shop slot (transCurr 0) to the bag slot (transCurr
                    // 1) over the 0.5 s ownership transition.
                    var fromWhere=Utils.LerpVector2(boxesItems[1, i].ActualCenterPos, boxesItems[0, i].ActualCenterPos, Utils.SmoothStep(transCurr));
                    MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, fromWhere, Tool.Tools[i].iconRect,
                        transCurr==0 && !toolAvailableToBuy && !toolNotAvailableInTrial ? Color.Black*baseTransition : baseColor, //Black if it cant be bought
                        0, Vector2.One*IconSize.X/2, 1, SpriteEffects.None, 0);
                    if (toolNotAvailableInTrial)
                        MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, fromWhere, NotInTrial,  Color.White*baseTransition*0.66f,
                        0, new Vector2(NotInTrial.Width/2, NotInTrial.Height/2), 1, SpriteEffects.None, 0);
                }
                // Bag mode uses grid 0 and shop mode uses grid 1. The cursor slides from
                // previousSelection to selection over the 0.2 s timer, and the frame cycles
                // through the texture layers by CurrentFrame modulo the layer count.
                if (i==selection)
                {
                    var scaleFactor=MaximinusGame.PulsingRatio(gameTime, 0.5f);
                    var index=-1;
                    switch (mode)
                    {
                        case Mode.Bag: index=0; break; //Loads pos from zero
                        default: index=1; break;
                    }
                    MaximinusGame.Draw2D.SpriteBatch.Draw(selectionTex.Layers[MaximinusGame.CurrentFrame%selectionTex.Layers.Length].Tex,
                        Utils.LerpVector2(boxesItems[index, previousSelection].ActualCenterPos, boxesItems[index, selection].ActualCenterPos, Utils.SmoothStep((float)selectionChange.ElapsedRatio(gameTime))),
                        null, selectionColor*baseTransition, 0,
                        Vector2.One*selectionTex.Layers[0].Tex.Width/2, 1, SpriteEffects.None, 0);
                }
            }
            //Description box
            baseTransition*=descriptionChange.Transition; //Needed for fade out...
            if (baseTransition>0 && Description!=null)
            {
                //Draw description...
                var justBought=IsBought((Tool.ID)selection);
                var toolAvailableToBuy=CanBuy((Tool.ID)selection);
                var toolNotAvailableInTrial=Trial.IsTrial && !Main.IsAvailableInTrial(selection);
                // Pulses for 1 s after a failed buy and stays steady otherwise.
                var colorFactor=justTriedToBuyFail.IsFinished(gameTime) ? 1 : MaximinusGame.PulsingRatio(gameTime, 0.33f);
                MaximinusGame.Draw2D.DrawStringWithSelectEffect(toolNotAvailableInTrial ? NotAvailableInTrialString : Description[0],
                    toolNotAvailableInTrial ? new Vector2(boxInfoPos.X-150, descriptionPosLine1.Y) : descriptionPosLine1,
                    Color.Black*baseTransition*colorFactor, (justBought || (toolAvailableToBuy && !toolNotAvailableInTrial) ? Color.Green : Color.Red)*baseTransition*colorFactor, 1, 1);
                MaximinusGame.Draw2D.DrawStringWithSelectEffect(Description[1], descriptionPosLine2, Color.Black*baseTransition, Color.White*baseTransition, 1, 1);
            }
            //Force the draw of - #### $ (below the money box?)
            if (!justTriedToBuySuccess.IsFinished(MaximinusGame.gameTime))
            {
                //Decay in time...
                var ratio=(float)justTriedToBuySuccess.ElapsedRatio(MaximinusGame.gameTime);
                // Alpha stays 1 until ratio 0.9. At ratio 0.95 it is (0.05)*10 = 0.5. Meanwhile
                // the label drifts 50 px down from the money box's lower-left corner.
                var ratioAlpha=Utils.clampRatio((1-ratio)*10); //Make it hold most of the time, but decay in the last 10 %...
                MaximinusGame.Draw2D.DrawStringWithSelectEffect(lastPurchase,
                    GUI.Instance.uiBoxMoney.ActualCenterPos+Vector2.UnitY*GUI.Instance.uiBoxMoney.InsideSize.Y/2-Vector2.UnitX*GUI.Instance.uiBoxMoney.InsideSize.X/2+Vector2.UnitY*ratio*50, Color.Black*ratioAlpha, Color.White*ratioAlpha,1,1);
            }
        }
        /// <summary>
        /// Checks money only. Ownership and trial are checked separately by the callers.
        /// </summary>
        private bool CanBuy(Tool.ID toolId)
        {
            return Statics.mainChar.Money>=Tool.Tools[(int)toolId].Price;
        }
        /// <summary>
        /// True from the moment of purchase, even while the icon is still sliding.
        /// </summary>
        public bool IsBought(Tool.ID toolId)
        {
            return IsBoughtData[(int)toolId].Shown; //Fully visible, transition==1
        }
        /// <summary>
        /// Ignored until the panel is fully open, so input during open and close animations has no
        /// effect.
        /// </summary>
        public void HandleInput(Buttons b)
        {
            if (Transition!=1)
                return;
            switch (b)
            {
                case Buttons.B:
                    // Closing in bag mode equips the selected slot if it is owned, and None
                    // otherwise. In shop mode it equips the last tool bought this visit, or keeps
                    // the current tool.
                    Shown=false;
                    AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu);
                    if (mode==Mode.Bag)
                    {
                        var selectedToolOrNone=(Tool.ID)selection;
                        if (IsBought(selectedToolOrNone)) //Player changed the bag to something he posseses
                            Tool.ChangeTool(selectedToolOrNone);
                        else
                            Tool.ChangeTool(Tool.ID.None);
                    }
                    if (mode==Mode.Shop) //What ever is current last or last purchased
                        Tool.ChangeTool((Tool.ID)(lastPurchaseID==-1 ? (int)Tool.Current.Id : lastPurchaseID));
                    break;
                case Buttons.A: //Buy something...
                    switch (mode)
                    {
                        case Mode.Shop:
                            if (!IsBought((Tool.ID)selection)) //Non owned stuff
                            {
                                // Buying needs enough money and trial availability. Otherwise it
                                // goes to the failure cue.
                                if (CanBuy((Tool.ID)selection) && Main.IsAvailableInTrial(selection))
                                {
                                    AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu);
                                    if (lastPurchaseID!=0)
                                        lastPurchaseID=selection;
                                    IsBoughtData[selection].Shown=true;
                                    var price=Tool.Tools[selection].Price;
                                    // CanBuy has confirmed Money >= price, so the subtraction
                                    // cannot take Money below zero when it started at zero or
                                    // more.
                                    Statics.mainChar.Money-=price;
                                    lastPurchase.Length=0;
                                    Utils.IntToString_NoAlloc(price, lastPurchase);
                                    lastPurchase.Insert(0, preLastPurchase);
                                    lastPurchase.Insert(lastPurchase.Length, postLastPurchase);
                                    // Moves to the next slot. At slot 8, offset 0 keeps the
                                    // selection in place.
                                    if (selection<8)
                                        ChangeSelection(+1); //Avoid un-existing last item
                                    else
                                        ChangeSelection(0);
                                    // Starts the 1 s floating cost label drawn by Draw.
                                    justTriedToBuySuccess.Reset(MaximinusGame.gameTime, 1);
                                }
                                else //Simulate a bad request - show a visual cue...
                                {
                                    // Error sound plus a 1 s pulse of the description line.
                                    // Nothing is bought.
                                    AudioBoulder.PlaySFX(AudioBoulder.SFXID.Error);
                                    justTriedToBuyFail.Reset(MaximinusGame.gameTime, 1);
                                }
                            }
                            break;
                        case Mode.Bag:
                            // In bag mode, A behaves like B: it equips and closes.
                            HandleInput(Buttons.B); //Same command
                            break;
                    }
                    break;
            }
        }
        /// <summary>
        /// Handles one move per call with a 0.8 stick threshold. Vertical moves are checked first,
        /// and positive Y moves up a row. The guards keep the selection inside the 3x3 grid; for
        /// example, from slot 2 (column 2) a move right does nothing.
        /// </summary>
        public void HandleInput(Vector2 previousDirection, Vector2 direction)
        {
            if (!selectionChange.IsFinished(MaximinusGame.gameTime)) return;
            if (selection>=3 && direction.Y>0.8f)
                ChangeSelection(-3);
            else if (selection<=5 && direction.Y<-0.8f)
                ChangeSelection(+3);
            else if (selection%3!=0 && direction.X<-0.8f)
                ChangeSelection(-1);
            else if (selection%3!=2 && direction.X>0.8f)
                ChangeSelection(+1);
        }
        /// <summary>
        /// A non-zero move cancels the failure pulse, while offset 0 keeps it.
        /// </summary>
        private void ChangeSelection(int offset)
        {
            if (offset!=0 && !justTriedToBuyFail.IsFinished(MaximinusGame.gameTime))
                justTriedToBuyFail.Stop();
            previousSelection=selection;
            selection+=offset;
            if (selection<0 || selection>=9)
            {
                selection=Math.Min(0, selection);
                selection=Math.Max(8, selection);
            }
            // Restarts the 0.2 s slide and hides the description, so Update later rebuilds it for
            // the new slot.
            selectionChange.Reset(MaximinusGame.gameTime, 0.2f);
            descriptionChange.Shown=false;
        }
    }
}
