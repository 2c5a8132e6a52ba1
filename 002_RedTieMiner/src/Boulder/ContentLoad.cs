/*
 * Loads every asset and builds every singleton the game needs, in one fixed sequence, inside
 * Callback. Before each stage it sets MaximinusGame.ContentLoadString, so the string always names
 * the stage that is running. The order matters wherever a later step reads something an earlier
 * one stored. For example, the Shop constructor reads named rectangles from Textures.Sheet and
 * Textures.Sheet2, so both sheets are loaded before it. Callback ends by setting
 * ContentLoadFinished, which stays false if any step throws.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Maximinus;

namespace Boulder
{
    /// <summary>
    /// This should be called inside the content loader thread...
    /// Remember that letting the thread load the content ASYNCHRONOUSLY
    /// means that you lose csContentManager... you should use the one on MaximinusGame
    /// </summary>
    public class ContentLoad
    {
        /// <summary>
        /// Must run only once. The Shop constructor throws when Shop.Instance is already set, so a
        /// second call would fail at the Shop stage.
        /// </summary>
        public static void Callback()
        {
            Utils.InitFirst1000NumberStrings(); //PreAlloc the string used for drawing numbers (avoids allocs)
            // The label is assigned before the work it names. If a stage throws, the label left
            // behind names the stage that failed.
            MaximinusGame.ContentLoadString="Start Pos";
            StartShopPos.LoadContent();
            MaximinusGame.ContentLoadString="Sprite sheets";
            // Both sheets have to be loaded before UIBox, Tools, Shop and CustomDigits, because
            // each of those reads textures or named source rectangles from Textures.Sheet or
            // Textures.Sheet2.
            Textures.Sheet=MaximinusGame.ContentManager.Load<MaximinusDataTypes.SpriteSheet>(Statics.Paths.Sprites+"spriteSheetMain");
            Textures.Sheet2=MaximinusGame.ContentManager.Load<MaximinusDataTypes.SpriteSheet>(Statics.Paths.Sprites+"sheet2");
            MaximinusGame.ContentLoadString="UIBox";
            UIBoxBoulder.LoadContent();
            MaximinusGame.ContentLoadString="Tools";
            Tool.LoadContent();
            MaximinusGame.ContentLoadString="Shop";
            // The new object is not kept here; the Shop constructor stores itself in
            // Shop.Instance.
            new Shop();
            MaximinusGame.ContentLoadString="Animations";
            // Each character animation is a layered texture under the TexChars path, stored in a
            // static field on Textures.Sprites. All of them are assigned before
            // Character.LoadContent runs on the next group's last line.
            Textures.Sprites.MainActivatePickAxle=MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexChars+"mainActivatePickAxle");
            Textures.Sprites.IntroMinerActivatePickAxle=MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexChars+"introMinerActivatePickAxle");
            Textures.Sprites.MainRun=MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexChars+"mainRun");
            Textures.Sprites.MainJump=MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexChars+"mainJump");
            Textures.Sprites.MainIdle=MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexChars+"mainIdle");
            Textures.Sprites.IntroMinerIdle=MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexChars+"introMinerIdle");
            Textures.Sprites.MainCrush=MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexChars+"mainCrush");
            Textures.Sprites.IntroMinerCrush=MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexChars+"introMinerCrush");
            Textures.Sprites.MainDrowning=MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexChars+"mainDrowning");
            Textures.Sprites.MainDrowned=MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexChars+"mainDrowned");
            Textures.Sprites.MainBurnt=MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexChars+"mainBurnt");
            Textures.Sprites.LegsRun=MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexChars+"legs");
            Textures.Sprites.LegsIdle=MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexChars+"legsIdle");
            Textures.Sprites.LegsSwim=MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexChars+"legsSwim");
            Textures.Sprites.BloodSide=MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexChars+"bloodSide");
            Textures.Sprites.BloodSplash=MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexChars+"bloodSplash");
            Textures.Sprites.WaterSplash=MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexChars+"waterSplash");
            Textures.Sprites.Tie=MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexChars+"tie");
            Character.LoadContent();
            MaximinusGame.ContentLoadString="Camera";
            new CameraBoulder();
            MaximinusGame.ContentLoadString="Background";
            new Background();
            MaximinusGame.ContentLoadString="Dyn Items";
            DynamicItem.LoadContent();
            MaximinusGame.ContentLoadString="Cell Drawer";
            CellDrawer.LoadContent();
            MaximinusGame.ContentLoadString="Main Char";
            // The player character is created only after Character.LoadContent and the camera,
            // background, dynamic item and cell drawer stages. Shop later reads Money from
            // Statics.mainChar, so this assignment has to exist before any purchase.
            Statics.mainChar=new Character(true /*main char*/);
            MaximinusGame.ContentLoadString="GUI";
            new GUI();
            // The digit glyphs come from the "Digits" region of the main sheet, so this call
            // depends on Textures.Sheet being loaded above.
            CustomDigits.LoadContent(Textures.Sheet.Texture,Textures.Sheet.SourceRectangle("Digits"));
            MaximinusGame.ContentLoadString="Map";
            new Map();
            MaximinusGame.ContentLoadString="Threads";
            Level.LoadContent();
            MaximinusGame.ContentLoadString="Special Items";
            SpecialItem.LoadContent();
            MaximinusGame.ContentLoadString="Cell Mine Animation";
            new CellMineLogic();
            MaximinusGame.ContentLoadString="Menus";
            Menus.LoadContent();
            MaximinusGame.ContentLoadString="Save Data";
            // Saved progression is read only after the map, level, items and menus exist.
            Progression.Load();
            MaximinusGame.ContentLoadString="Audio";
            AudioBoulder.LoadContent(); //Just the stream object is loaded...
            Intro.LoadContent();
            new Intro.Updater();
            // This is the final statement, so the flag goes true only after every stage above has
            // returned without an exception.
            MaximinusGame.ContentLoadFinished=true; //This will make the content thread quit!!!
        }
    }
}
