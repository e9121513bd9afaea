using UnityEngine;
using System;
using static System.Math;
using static UnityEngine.Mathf;

// Background music of a scene, on or off as Settings.SoundMusic says.
public class Music : MonoBehaviour {

	private AudioSource _source;
	private Settings _settings;
	private float _volume;

	// Plays or stops the music as the settings say. With restart, the volume is
	// restored (after a fade out) and the music starts over from the beginning.
	public void Configure(bool restart) {
		if (restart) {
			_source.Stop();
			SetVolumeScale(1.0f);
		}

		if (_settings.SoundMusic) {
			// Running music is left where it is unless restart stopped it first.
			if (!_source.isPlaying) {
				_source.Play();
			}
		} else {
			_source.Stop();
		}
	}

	// Scales the volume set up on the AudioSource, clamped to [0, 1].
	public void SetVolumeScale(float scale) {
		_source.volume = _volume * Mathf.Clamp01(scale);
	}

	private void Start() {
		Configure(false);
	}

	private void Awake() {
		_source = GetComponent<AudioSource>();
		_settings = Settings.Instance;
		// The volume set up on the AudioSource is kept as the base, so each scale multiplies that
		// base and repeated fades never compound.
		_volume = _source.volume;
	}

}
