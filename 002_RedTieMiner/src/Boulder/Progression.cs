/*
 * Tracks how many levels are unlocked and writes that number as a single byte on a background
 * thread, except in trial mode. Load must run first: it sets up storage and turns a missing or
 * unreadable save into 0.
 */
using System;
using Maximinus;
using Maximinus.Threading;

namespace Boulder
{
	public class Progression
	{
		public static int NumberOfUnlockedLevels = -1; //-1 if first time the user play

		private static bool saving = false;
		private static ManagedThread thread;

		public static void Load()
		{
			Storage.Initialize("save-data");

			try
			{
				int position = 0;

				NumberOfUnlockedLevels = Storage.Load(1, out position)[0];
			}
			catch(Exception)
			{
			}

			if(NumberOfUnlockedLevels == -1)
				NumberOfUnlockedLevels = 0;
		}

		public static void Save(int newLevelNumberUnlocked)
		{
			// The count never goes down: Save(2) with 1 level unlocked sets it to 3, while Save(0)
			// with 3 unlocked returns here.
			if(newLevelNumberUnlocked + 1 < NumberOfUnlockedLevels)
				return;

			NumberOfUnlockedLevels = newLevelNumberUnlocked + 1;

			if(Trial.IsTrial)
				return;

			// The saving flag keeps a new thread from starting while a write is still running.
			if(!saving && !Trial.IsTrial)
			{
				thread = new ManagedThread();

				thread.AddTask(new ThreadTask(SaveCallback));
			}
		}

		private static void SaveCallback()
		{
			try
			{
				saving = true;

				byte[] data = new byte[1];
				data[0] = (byte)NumberOfUnlockedLevels;

				Storage.Save(data);
			}
			catch(Exception)
			{
			}
			finally
			{
				saving = false;

				thread.Kill();
			}
		}
	}
}
