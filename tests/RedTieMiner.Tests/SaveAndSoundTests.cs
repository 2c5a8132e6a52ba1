/*
 * Checks that level progress is written to and read back from the Storage file, and that music is
 * muted and the oxygen warning loop plays at the expected moments. SaveFile reads Storage's
 * private static path by reflection. The save test keeps any existing file's bytes and, in
 * finally, writes them back or deletes the file, and it switches trial mode back on.
 */
using System.IO;
using Boulder;
using Maximinus;
using Maximinus.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RedTieMiner.Tests
{
	public class SaveAndSoundTests
	{
		static string SaveFile { get { return (string)typeof(Storage).GetField("file", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null); } }

		[Fact]
		public void ProgressIsSavedOnlyUpwardOnlyInTheFullVersionAndLoadedAtStart()
		{
			Play.Start();
			byte[] kept = File.Exists(SaveFile) ? File.ReadAllBytes(SaveFile) : null;
			try
			{
				if (kept != null)
				{
					File.Delete(SaveFile);
				}
				// Save raises the unlocked count only when the finished level is at least the
				// current count: Save(1) leaves 3, and Save(3) gives 4. In trial mode no file
				// appears, even after 5 frames.
				Progression.NumberOfUnlockedLevels = 3;
				Progression.Save(1);
				Assert.Equal(3, Progression.NumberOfUnlockedLevels);
				Progression.Save(3);
				Assert.Equal(4, Progression.NumberOfUnlockedLevels);
				Play.Frames(5);
				Assert.False(File.Exists(SaveFile));
				Trial.IsTrial = false;
				// A directory placed at the save path means the full-version Save(4) cannot write
				// the file. The test only needs the call not to throw, and it waits a second
				// before removing the directory.
				Directory.CreateDirectory(SaveFile);
				Progression.Save(4);
				System.Threading.Thread.Sleep(1000);
				Directory.Delete(SaveFile);
				Progression.NumberOfUnlockedLevels = 0;
				Play.ToLevel(2);
				Statics.mainChar.PositionChangeTeleport = SpecialItem.DoorEndPos + Vector2.UnitY * 16;
				Play.Until(() => Menus.EndLevel.Transition.Shown, 30);
				// Finishing level 2 in the full version writes a one-byte file holding 3. Loading
				// a file holding 2 sets the count to 2.
				Play.Until(() => File.Exists(SaveFile) && File.ReadAllBytes(SaveFile).Length == 1, 100);
				Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(SaveFile));
				File.WriteAllBytes(SaveFile, new byte[] { 2 });
				Progression.NumberOfUnlockedLevels = -1;
				Progression.Load();
				Assert.Equal(2, Progression.NumberOfUnlockedLevels);
			}
			finally
			{
				Trial.IsTrial = true;
				if (kept != null)
				{
					File.WriteAllBytes(SaveFile, kept);
				}
				else
				{
					File.Delete(SaveFile);
				}
			}
		}

		[Fact]
		public void MusicIsMutedInTheQuitDialogAndNearTheExitAndTheOxygenWarningLoops()
		{
			Play.ToMainMenu();
			Play.Frames(2);
			Assert.False(SongPlaylist.Muted);
			// Escape on the main menu opens the quit dialog and mutes the music; in a running
			// level it is unmuted again.
			Play.Press(Keys.Escape);
			Assert.True(SongPlaylist.Muted);
			Play.Press(Keys.B);
			Play.ToLevel(0);
			Assert.False(SongPlaylist.Muted);
			Statics.mainChar.PositionChangeTeleport = new Vector2(35 * 40 + 20, 30 * 40 + 20);
			Play.Until(() => Statics.mainChar.swimTransition.Shown, 60);
			// At 0.4 oxygen while swimming, the warning loop is on within 2 frames.
			Statics.mainChar.oxygenRemaining = 0.4f;
			Play.Frames(2);
			Assert.True(AudioBoulder.SFXloopStatuses[(int)AudioBoulder.SFXLOOPID.Warning]);
			// Standing 300 units left of the exit door mutes the music.
			Statics.mainChar.PositionChangeTeleport = SpecialItem.DoorEndPos - Vector2.UnitX * 300;
			Play.Frames(2);
			Assert.True(SongPlaylist.Muted);
		}
	}
}
