/*
 * Starts background music for a scene. Tracks set in the inspector play at once, optionally from a
 * random offset. With none set, it waits for the level settings loaded event. It then reads a
 * comma-separated track list from the config section for the current level and always starts it at
 * a random offset.
 */
using System.Linq;
using UniRx;
using UnityEngine;

namespace GartaLin.Components
{
	public class MusicPlaylist : uFrame.Kernel.uFrameComponent
	{
		public string[] tracks;
		public bool randomStart;//Начать с рандомного трека
		
		public void Awake()
		{
			if (tracks.Length > 0)
			{
				Services.SoundManager.GetInstance().PlayMusic(tracks);
				if (randomStart)
				{
					Services.SoundManager.GetInstance().Update();
					Services.SoundManager.GetInstance().MusicRandomOffset();
				}
			}
			else
			{
				this.OnEvent<Services.LevelSettingsServiceLoadedEvent>().Subscribe(x => SetupLevelMusic());
			}
			
		}

		private void SetupLevelMusic()
		{
			IniSectionAccessor section = ConfigDatabase.instance.GetSection("music", "level_" + uFrame.Kernel.uFrameKernel.Container.Resolve<Services.LevelSettingsService>().currentLevel);
			string trackString = section.GetString("tracks", string.Empty);
			if (!string.IsNullOrEmpty(trackString))
			{
				// For example " a, b,,c " becomes [a, b, c]: entries are trimmed and empty ones
				// dropped. If nothing is left, no music is started.
				string[] newTracks = trackString.Split(',').Select(x => x.Trim()).Where(x => !string.IsNullOrEmpty(x)).ToArray();
				if (newTracks.Length > 0)
				{
					Services.SoundManager.GetInstance().PlayMusic(newTracks);
					Services.SoundManager.GetInstance().Update();
					Services.SoundManager.GetInstance().MusicRandomOffset();
				}
			}
		}
	}
}
