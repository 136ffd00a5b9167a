/*
 * Persists the master, sfx and music volumes as JSON in the save-data folder; the settings asset
 * itself is loaded lazily from Resources.
 */
using System;
using System.IO;

using UnityEngine;
using UnityEngine.Audio;

using FightersAPI;
using UnityEngine.Serialization;

namespace Grammarian {
	public class AudioSettings : ScriptableObject {
		[System.Serializable]
		public class Data {
			/// <summary>
			/// The lower bound keeps each volume above zero.
			/// </summary>
			[Range(0.0001f,1f)]
			public float masterVolume;
			[Range(0.0001f,1f)]
			public float sfxVolume;
			[Range(0.0001f,1f)]
			public float musicVolume;
		}

		public string       path;
		public Data         data;

		static AudioSettings m_instance;

		public static AudioSettings Instance {
			get {
				if (m_instance == null) {
					m_instance = Resources.Load<AudioSettings>( "AudioSettings" );
				}

				return m_instance;
			}
		}

		public void CreateNew() {
			data = new Data {
				masterVolume = 1f,
				musicVolume = 1f,
				sfxVolume = 1f
			};
			Save();
			Debug.LogWarning("new audio settings created");
		}

		public bool Save() {
			try {
				string dataText = JsonUtility.ToJson( data, true );
				// Writes pretty-printed JSON to the file named in path, resolved through
				// SavegameManager.GetSaveDataPath; any IO error is logged and reported as false.
				File.WriteAllText( SavegameManager.GetSaveDataPath(path), dataText );
				return true;
			} catch(Exception e) {
				Debug.LogWarning(e);
			}

			return false;
		}

		public bool Load() {
			try {
				if( File.Exists(SavegameManager.GetSaveDataPath(path)) ) {
					string loadedData = File.ReadAllText(SavegameManager.GetSaveDataPath(path));
					data = JsonUtility.FromJson<Data>( loadedData );
					return true;
				} else {
					return false;
				}
			} catch(Exception e) {
				// A read or JSON parse failure resets the volumes to full-volume defaults and
				// overwrites the file, yet still returns false; a missing file only returns false
				// and writes nothing.
				Debug.LogWarning(e);
                CreateNew();
			}

			return false;
		}
	}
}
