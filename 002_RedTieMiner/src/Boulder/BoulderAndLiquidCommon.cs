/*
 * Simulates falling solids and liquids on a cell grid. Each item adds itself to the static items
 * list, and its index there is the ID that cells store, with -1 meaning empty. A solid fills a
 * whole cell through SolidIndex, and a liquid fills one quarter of a 2x2 sub-grid through
 * LiquidIndexes. Each frame Update tries to move an item down, otherwise sideways. ChangePos then
 * moves its ID to the new cell and sets a pixel offset pointing back to the old place, which
 * Update shrinks by Speed per frame and Draw adds to the screen position, so the item glides into
 * place. Lava touching water turns its cell to coal instead of moving.
 */
using System;
using System.Collections.Generic;

using BoulderDataTypes;
using Maximinus;
using Microsoft.Xna.Framework;


namespace Boulder
{
    public class DynamicItem
    {
        /// <summary>
        /// Pixels the animation offset shrinks by on each Update; with NbFramesByMovement at 20, a
        /// liquid step takes 10 updates to finish.
        /// </summary>
        protected const int Speed = 2;
        /// <summary>
        /// Starting pixel offset of a liquid step; only liquid moves use it, while solids start
        /// from a full CellSize.
        /// </summary>
        protected const int NbFramesByMovement = 20;

        /// <summary>
        /// Loaded by LoadContent; both Liquid and Rock pass it as their texture, so its width sets
        /// Size for both.
        /// </summary>
        protected static Rectangle TexLiquid;

        /// <summary>
        /// An item's ID is its index here, so entries must not be removed or reordered while cells
        /// still hold IDs; ResetAll empties it and IDs restart at 0.
        /// </summary>
        public static List<DynamicItem> items = new List<DynamicItem>();


        public LiquidType LiquidType { get { return liquidType; } }

        /// <summary>
        /// Texture width in pixels; the constructor requires it to divide CellSize.
        /// </summary>
        public readonly int Size;

        public readonly Rectangle Tex;

        public readonly int ID;

        protected float rotation;

        private readonly bool IsSolidRatherThanLiquid;

        private SolidType solidType;
        private LiquidType liquidType;

        /// <summary>
        /// Quarter of the parent cell a liquid occupies, with column X and row Y each 0 or 1;
        /// solids hold (-1,-1).
        /// </summary>
        private Point subIndex;
        public readonly Color color;
        public readonly Color MapColor;

        /// <summary>
        /// True only in the Update where a negative Y offset reaches zero, so Rock still animates
        /// on that frame.
        /// </summary>
        protected bool lastFrameOfMovement;
        /// <summary>
        /// Preferred side for liquids, +1 right or -1 left; random at creation, then set to the
        /// last sideways move so a liquid keeps flowing the same way.
        /// </summary>
        protected int movementSens;

        protected Cell MyParentCell; // managed by the Level.

        /// <summary>
        /// Grid coordinates of the parent cell; inside ChangePos, before MyParentCell is replaced,
        /// this still gives the old cell.
        /// </summary>
        protected Point PosInLevel { get { return MyParentCell.RealPosInLevel; } }

        /// <summary>
        /// Pixel position of a liquid's quarter inside its cell; zero for solids.
        /// </summary>
        protected Vector2 OffsetForSmallItems;
        /// <summary>
        /// Remaining pixel offset from the item's cell toward where it came from; new moves are
        /// decided only while it is zero.
        /// </summary>
        protected Point offset;

        private readonly Vector2 OriginFloat;

        /// <summary>
        /// Frame number of the last Update that ran; starts at -1 so the first call runs.
        /// </summary>
        private int LastFrameOfUpdate;

        /// <summary>
        /// Transition used by Draw to dim the item; only Rock advances it.
        /// </summary>
        protected ObjDrawUpdateWithTransition AboveLiquid;

        public static void LoadContent()
        {
            TexLiquid = Textures.Sheet.SourceRectangle("water");
        }

        public static void ResetAll()
        {
            items.Clear();
        }

        /// <summary>
        /// Returns the new solid's ID, or -1 for None or any type without a case, so the result can
        /// go straight into a cell's SolidIndex.
        /// </summary>
        public static int NewSolid(Cell MyParentCell, SolidType newSolidType, Point posInLevel)
        {
            switch (newSolidType)
            {
                case SolidType.Boulder:
                    return new Rock(MyParentCell, posInLevel).ID;
                case SolidType.None:
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Builds a 2x2 grid of liquid IDs indexed [column,row] like subIndex, with -1 where the
        /// type is None; e.g. water and lava in two quarters give nbLiquids 2.
        /// </summary>
        public static int[,] NewLiquids(Cell MyParentCell, LiquidType[,] newLiquidTypes, Point posInLevel, out int nbLiquids)
        {
            nbLiquids = 0;

            int[,] out_Liquids = new int[2, 2];

            for (int i = 0; i < 2; i++)
                for (int j = 0; j < 2; j++)
                {
                    Point subIndex = new Point(i, j);
                    switch (newLiquidTypes[i, j])
                    {
                        case LiquidType.Water:
                            out_Liquids[i, j] = new Liquid(MyParentCell, posInLevel, subIndex, LiquidType.Water).ID;
                            nbLiquids++;
                            break;
                        case LiquidType.Lava:
                            out_Liquids[i, j] = new Liquid(MyParentCell, posInLevel, subIndex, LiquidType.Lava).ID;
                            nbLiquids++;
                            break;
                        case LiquidType.Acid:
                            out_Liquids[i, j] = new Liquid(MyParentCell, posInLevel, subIndex, LiquidType.Acid).ID;
                            nbLiquids++;
                            break;
                        case LiquidType.None:
                        default:
                            out_Liquids[i, j] = -1;
                            break;
                    }
                }

            return out_Liquids;
        }


        /// <summary>
        /// Whole-cell solid, drawn with a white tint and holding no quarter.
        /// </summary>
        public DynamicItem(Cell MyParentCell, Rectangle tex, Point posInLevel, SolidType solidType, Color MapColor)
            : this(MyParentCell, tex, posInLevel, true, solidType, LiquidType.None, new Point(-1, -1), Color.White, MapColor)
        {
        }

        /// <summary>
        /// Liquid in one quarter; it gets no colour on the map.
        /// </summary>
        public DynamicItem(Cell MyParentCell, Rectangle tex, Point posInLevel, LiquidType liquidType, Point subIndex, Color color)
            : this(MyParentCell, tex, posInLevel, false, SolidType.None, liquidType, subIndex, color, Color.Transparent)
        {
        }

        private DynamicItem(Cell MyParentCell, Rectangle tex, Point posInLevel, bool isSolidRatherThanLiquid, SolidType solidType, LiquidType liquidType, Point subIndex, Color color, Color MapColor)
        {
            Size = tex.Width;

            Tex = tex;
            rotation = 0;
            movementSens = Utils.RandomBool ? 1 : -1;
            this.MyParentCell = MyParentCell;

            OffsetForSmallItems = Vector2.Zero;
            offset = Point.Zero;

            IsSolidRatherThanLiquid = isSolidRatherThanLiquid;
            this.solidType = solidType;
            this.liquidType = liquidType;
            this.subIndex = subIndex;
            this.color = color;
            this.MapColor = MapColor;

            LastFrameOfUpdate = -1; // for multiple update in one frame management

            // Places the liquid in its quarter before it is first drawn.
            if (!IsSolidRatherThanLiquid)
                UpdateOffsetLiquidItem();

            // Read before the Add below, so ID equals this item's index in items; if the size
            // check throws, the item is never added.
            ID = items.Count;
            OriginFloat = Vector2.One * Size / 2;

            // A texture half a cell wide passes; any width larger than CellSize or not dividing it
            // throws.
            if (Size > DataTypes.CellSize || DataTypes.CellSize % Size != 0)
                throw new Exception("texture size not correct : should be a divider of " + DataTypes.CellSize);

            AboveLiquid = new Maximinus.ObjDrawUpdateWithTransition(0.5f, false, false, false);

            items.Add(this);
        }

        public virtual Rectangle OutlineWorldCoord { get { return Rectangle.Empty; } }

        /// <summary>
        /// E.g. quarter (1,0) gives (CellSize/2, 0) and quarter (1,1) gives (CellSize/2,
        /// CellSize/2).
        /// </summary>
        private void UpdateOffsetLiquidItem()
        {
            OffsetForSmallItems = new Vector2(subIndex.X * DataTypes.CellSize / 2, subIndex.Y * DataTypes.CellSize / 2);
        }

        /// <summary>
        /// A solid checks the whole cell below; a bottom-row liquid checks the top quarter of the
        /// same column in the cell below, and a top-row liquid checks the bottom quarter of its own
        /// cell.
        /// </summary>
        private bool HasNothingBelow
        {
            get
            {
                int yBelow = PosInLevel.Y + 1;

                if (IsSolidRatherThanLiquid)
                    return Level.Instance.GetCell(PosInLevel.X, yBelow).CanReceiveNewSolid;
                else if (subIndex.Y == 1)
                    return Level.Instance.GetCell(PosInLevel.X, yBelow).CanReceiveNewLiquid(subIndex.X, 0);
                else
                    return MyParentCell.CanReceiveNewLiquid(subIndex.X, subIndex.Y + 1);
            }
        }

        /// <summary>
        /// Casting -1 to this enum stands for no direction when ShouldSlide returns false.
        /// </summary>
        enum Direction { Down, Left, Right };

        /// <summary>
        /// The neighbour beside the item, then the one diagonally below it; X is flipped by the
        /// side being tried.
        /// </summary>
        private static readonly Point[] NeighborsOffsets = new Point[] { new Point(1, 0), new Point(1, 1) };


        /// <summary>
        /// Multiplies each value of Statics.Sides by multiply, so multiply decides which side is
        /// tried first; the first side able to take the item wins, reported as Right when the
        /// product is 1 and Left otherwise.
        /// </summary>
        private bool ShouldSlide(out Direction slideSens)
        {
            // Solids pick a random preference on each call, while liquids reuse movementSens.
            int multiply = IsSolidRatherThanLiquid ? (Utils.RandomBool ? 1 : -1) : movementSens; // movementSens is set on creation

            foreach (int _multiply in Statics.Sides)
            {
                bool temp = false;

                if (IsSolidRatherThanLiquid)
                {
                    var belowCellBaseType = Level.Instance.GetCell(PosInLevel.X, PosInLevel.Y + 1).BaseType;
                    // A solid resting on soil or unbreakable ground never slides, so it can only
                    // roll off other items.
                    if (belowCellBaseType == BaseType.Soil || belowCellBaseType == BaseType.Unbreakable)
                    {
                        slideSens = (Direction)(-1);
                        return false;
                    }

                    // Both the cell beside it and the cell below that one must accept a solid, so
                    // the rock can move over and then fall.
                    temp = Level.Instance.GetCell(PosInLevel.X + NeighborsOffsets[0].X * _multiply * multiply, PosInLevel.Y + NeighborsOffsets[0].Y).CanReceiveNewSolid &&
                                    Level.Instance.GetCell(PosInLevel.X + NeighborsOffsets[1].X * _multiply * multiply, PosInLevel.Y + NeighborsOffsets[1].Y).CanReceiveNewSolid;
                }
                else
                {
                    // Neighbour quarter in the same row; stepping past the edge wraps into the
                    // next cell, e.g. column 0 moving left becomes column 1 of cell X-1.
                    int subIndexX = subIndex.X + _multiply * multiply;

                    int i = PosInLevel.X;

                    if (subIndexX == -1)
                    {
                        subIndexX += 2;
                        i--;
                    }
                    else if (subIndexX == 2)
                    {
                        subIndexX -= 2;
                        i++;
                    }


                    temp = Level.Instance.GetCell(i, PosInLevel.Y).CanReceiveNewLiquid(subIndexX, subIndex.Y);
                }

                if (temp)
                {
                    slideSens = (_multiply * multiply == 1) ? Direction.Right : Direction.Left;
                    return true;
                }
            }

            slideSens = (Direction)(-1);
            return false;
        }

        /// <summary>
        /// Checks the four quarters sharing an edge: the other row and the other column in this
        /// cell, then the quarters across the cell edges this one touches, e.g. column 0 looks at
        /// column 1 of the cell to the left and row 0 at row 1 of the cell above.
        /// </summary>
        private bool TouchingAnyWaterCell
        {
            get
            {
                if (IsThisLiquidWater(MyParentCell.LiquidIndexes[subIndex.X, (subIndex.Y + 1) % 2])) return true;
                if (IsThisLiquidWater(MyParentCell.LiquidIndexes[(subIndex.X + 1) % 2, subIndex.Y])) return true;
                if (IsThisLiquidWater(Level.Instance.GetCell(subIndex.X == 0 ? PosInLevel.X - 1 : PosInLevel.X + 1, PosInLevel.Y).LiquidIndexes[(subIndex.X + 1) % 2, subIndex.Y])) return true;
                if (IsThisLiquidWater(Level.Instance.GetCell(PosInLevel.X, subIndex.Y == 0 ? PosInLevel.Y - 1 : PosInLevel.Y + 1).LiquidIndexes[subIndex.X, (subIndex.Y + 1) % 2])) return true;
                return false;
            }
        }

        /// <summary>
        /// -1 marks an empty slot; any other value is looked up in items.
        /// </summary>
        private bool IsThisLiquidWater(int liquidIndex)
        {
            if (liquidIndex == -1) return false;
            DynamicItem other = items[liquidIndex];
            return (!other.IsSolidRatherThanLiquid && other.liquidType == LiquidType.Water);
        }

        /// <summary>
        /// Runs at most once per frame: the lava check, then a move decision only when no animation
        /// is running, then the offset shrinks toward zero.
        /// </summary>
        public virtual void Update()
        {
            // A second call in the same frame would otherwise move the item twice.
            if (MaximinusGame.CurrentFrame == LastFrameOfUpdate) return;

            LastFrameOfUpdate = MaximinusGame.CurrentFrame;

            // Lava interaction
            if (!IsSolidRatherThanLiquid && liquidType == LiquidType.Lava && TouchingAnyWaterCell)
            {
                // The lava item itself is not moved or removed; only its cell turns to coal.
                MyParentCell.BaseType = BaseType.Coal;
                MyParentCell.Scale = 0;
                return;
            }

            if (offset == Point.Zero)
            {
                if (HasNothingBelow) ChangePos(Direction.Down);
                else
                {
                    Direction slideSens;
                    if (ShouldSlide(out slideSens)) ChangePos(slideSens);
                }
            }

            // Shrinks from either sign, e.g. 20, 18, down to 2, then 0.
            if (offset.X != 0)
            {
                if (Math.Abs(offset.X) > Speed)
                    offset.X -= Math.Sign(offset.X) * Speed;
                else
                    offset.X = 0;
            }

            lastFrameOfMovement = false;
            // Only a negative Y offset is animated, because the only vertical move is down and it
            // sets a negative offset.
            if (offset.Y < 0)
            {
                if (offset.Y < -Speed)
                    offset.Y += Speed;
                else
                    offset.Y = 0;
                lastFrameOfMovement = (offset.Y == 0);
            }
        }

        /// <summary>
        /// Moves this ID from its current cell or quarter to the neighbour in dir, then sets offset
        /// so the item is still drawn at its old place.
        /// </summary>
        private void ChangePos(Direction dir)
        {
            int X = PosInLevel.X;
            int Y = PosInLevel.Y;
            Point pointIndex = subIndex;

            // Records sideways moves so a liquid keeps flowing the same way.
            if (dir != Direction.Down)
                movementSens = dir == Direction.Left ? -1 : 1;

            if (IsSolidRatherThanLiquid)
            {
                switch (dir)
                {
                    case Direction.Down:
                        Y++;
                        break;
                    case Direction.Left:
                        X--;
                        break;
                    case Direction.Right:
                        X++;
                        break;
                }
                // Must happen before MyParentCell is replaced below.
                MyParentCell.SolidIndex = -1;
                // PosInLevel still reads the old cell, so a move down gives (0, -CellSize) and a
                // move left gives (CellSize, 0).
                offset = new Point(DataTypes.CellSize * (PosInLevel.X - X), DataTypes.CellSize * (PosInLevel.Y - Y));
            }
            else // liquid : 2x2
            {
                switch (dir)
                {
                    case Direction.Down:
                        // From the bottom row a liquid enters the top row of the cell below; from
                        // the top row it stays in the same cell.
                        if (subIndex.Y == 1)
                        {
                            pointIndex.Y = 0;
                            Y++;
                        }
                        else
                            pointIndex.Y++;

                        // Negative so that Update shrinks it; the liquid starts 20 pixels above
                        // its new quarter.
                        offset = new Point(0, -NbFramesByMovement);
                        break;
                    case Direction.Right:
                        if (subIndex.X == 1)
                        {
                            pointIndex.X = 0;
                            X++;
                        }
                        else
                            pointIndex.X++;

                        offset = new Point(-NbFramesByMovement, 0);
                        break;
                    case Direction.Left:
                        if (subIndex.X == 0)
                        {
                            pointIndex.X = 1;
                            X--;
                        }
                        else
                            pointIndex.X--;

                        offset = new Point(NbFramesByMovement, 0);
                        break;
                }

                // The count drops only if the old slot still held an ID, so NbLiquids keeps
                // matching the number of filled quarters.
                if (MyParentCell.LiquidIndexes[subIndex.X, subIndex.Y] != -1)
                {
                    MyParentCell.LiquidIndexes[subIndex.X, subIndex.Y] = -1;
                    MyParentCell.NbLiquids--;
                }
                subIndex = pointIndex;
                
                // The quarter changes on every liquid move, even within the same cell.
                UpdateOffsetLiquidItem();
            }

            // apply
            MyParentCell = Level.Instance.GetCell(X, Y);
            // For a move inside one cell, GetCell returns the same cell and only the slot changes.
            if (IsSolidRatherThanLiquid)
                MyParentCell.SolidIndex = ID;
            else
            {
                MyParentCell.LiquidIndexes[subIndex.X, subIndex.Y] = ID;
                MyParentCell.NbLiquids++;
            }
        }

        public virtual void Draw()
        {
            Draw(Tex);
        }

        protected void Draw(Rectangle srcTex)
        {
            // The sprite origin is OriginFloat, so adding it here puts the texture's top-left at
            // the cell's screen position plus the animation and quarter offsets.
            Vector2 pos = Drawing2D.RoundFloatPos(OriginFloat + CameraBoulder.Instance.LevelPosToScreenPos(PosInLevel) + Utils.PointToVec2(offset) + OffsetForSmallItems);
            if (IsSolidRatherThanLiquid)
                pos.X -= 2;

            // Scales the tint from 1 down to 0.77 as AboveLiquid.Transition goes from 0 to 1;
            // water is scaled down further.
            float transitionValue = MathHelper.Lerp(1, 0.77f, AboveLiquid.Transition);
            if (liquidType == LiquidType.Water) transitionValue *= 0.7529412f;

            MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture,
                              pos,
                              srcTex,
                              color * transitionValue,
                              rotation,
                              OriginFloat,
                              IsSolidRatherThanLiquid ? 0.8333333f : 1,
                              Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
        }
    }
}
