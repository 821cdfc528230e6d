using UnityEngine;
using System;

public class BackgroundMusic : MonoBehaviour {
	[Serializable]
	public class Music {
		public string ID;
		public AudioClip clip;
	}

	public AudioSource backgroundMusicSource;
	public Music[] music;

	public void SetMusic(string ID) {
		for (int i = 0; i < music.Length; i++) {
			if (music[i].ID == ID) {
				backgroundMusicSource.clip = music[i].clip;
				backgroundMusicSource.Play();
			}
		}
	}
}
