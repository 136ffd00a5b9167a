/*
 * Stores the player's text-size mode as a small JSON file beside the savegame and maps that mode
 * to a font size set on the asset. The singleton is loaded from Resources. Load reads the file
 * and, on any failure, falls back to CreateNew, which picks a platform default and saves it.
 */
using System;
using System.IO;
using UnityEngine;

namespace Grammarian
{
    public class TextSettings : ScriptableObject
    {
        public enum Mode
        {
            Normal,
            Larger,
            Gigantic
        }

        [Serializable]
        public struct Data
        {
            public Mode mode;
        }

        [Serializable]
        public struct FontSize
        {
            public float normal;
            public float larger;
            public float gigantic;
        }

        /// <summary>
        /// File name passed through SavegameManager.GetSaveDataPath, so its location follows the
        /// same editor and build rules as the savegame.
        /// </summary>
        public string path;
        public Data data;
        public FontSize fontSize;

        private static TextSettings m_instance;
        public static TextSettings Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = Resources.Load<TextSettings>("TextSettings");
                }
                return m_instance;
            }
        }

        /// <summary>
        /// Mobile platforms default to Larger and others to Normal; the result is written to disk
        /// at once.
        /// </summary>
        public void CreateNew()
        {
            data = new Data
            {
                mode = Application.isMobilePlatform ? Mode.Larger : Mode.Normal
            };
            Save();

            Debug.LogWarning("new text settings created");
        }

        public bool Save()
        {
            try
            {
                string strData = JsonUtility.ToJson(data, true);
                // Errors are logged and turned into a false result rather than thrown.
                File.WriteAllText(SavegameManager.GetSaveDataPath(path), strData);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning(e.ToString());
            }
            return false;
        }

        /// <summary>
        /// A missing or unparsable file ends in the catch, which creates and saves defaults; the
        /// call still returns false, so callers can tell that defaults were used.
        /// </summary>
        public bool Load()
        {
            try
            {
                string strData = File.ReadAllText(SavegameManager.GetSaveDataPath(path));
                data = JsonUtility.FromJson<Data>(strData);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning(e.ToString());
                CreateNew();
            }
            return false;
        }

        /// <summary>
        /// Values outside the enum, such as a cast integer, fall back to the normal size.
        /// </summary>
        public float GetFontSize(Mode mode)
        {
            switch (mode)
            {
                case Mode.Normal:
                    return fontSize.normal;
                case Mode.Larger:
                    return fontSize.larger;
                case Mode.Gigantic:
                    return fontSize.gigantic;
                default:
                    return fontSize.normal;
            }
        }
    }
}
