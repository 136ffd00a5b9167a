/*
 * Defines integer ID constants for input categories, players and actions, so code can refer to
 * them by name instead of by raw number. The attributes on the Player and Action constants attach
 * friendly names, and for actions a category name, as metadata that can be read through
 * reflection. Being const, each value is copied into the compiled callers, so changing one
 * requires rebuilding every assembly that uses it.
 */
using System;
using Rewired;
using Rewired.Dev;

namespace RewiredConsts {
    /// <summary>
    /// Category IDs run from 0 to 2 with no gaps, and Default is 0.
    /// </summary>
    public static class Category {
        public const int Default = 0;
        public const int Document_Map = 1;
        public const int Dropdown_Map = 2;
    }

    public static class Player {
        /// <summary>
        /// System is 9999999 while Player0 is 0, so player IDs here do not form a contiguous range
        /// from 0 and cannot be used as array indexes without a check.
        /// </summary>
        [PlayerIdFieldInfoAttribute(friendlyName = "System")]
        public const int System = 9999999;
        [PlayerIdFieldInfoAttribute(friendlyName = "Player0")]
        public const int Player0 = 0;
    }

    /// <summary>
    /// Action IDs start at 1 and skip 8 to 11 and 13, so they are not list positions; each ID is
    /// used by exactly one constant.
    /// </summary>
    public static class Action {
        /// <summary>
        /// The friendly name in every action attribute matches the constant's identifier exactly,
        /// and every categoryName is Default.
        /// </summary>
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Horizontal")]
        public const int Horizontal = 1;
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Vertical")]
        public const int Vertical = 2;
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Submit")]
        public const int Submit = 3;
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Cancel")]
        public const int Cancel = 4;
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Start")]
        public const int Start = 5;
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Scroll_Vertical")]
        public const int Scroll_Vertical = 6;
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Scroll_Horizontal")]
        public const int Scroll_Horizontal = 7;
        /// <summary>
        /// Document_ and Dropdown_ actions also carry categoryName Default; no attribute here
        /// refers to the Category constants Document_Map or Dropdown_Map.
        /// </summary>
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Document_Left")]
        public const int Document_Left = 12;
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Document_Right")]
        public const int Document_Right = 14;
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Document_Up")]
        public const int Document_Up = 15;
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Document_Down")]
        public const int Document_Down = 16;
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Dropdown_Horizontal")]
        public const int Dropdown_Horizontal = 17;
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Dropdown_Vertical")]
        public const int Dropdown_Vertical = 18;
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Dropdown_Submit")]
        public const int Dropdown_Submit = 19;
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Dropdown_Cancel")]
        public const int Dropdown_Cancel = 20;
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Command_Left")]
        public const int Command_Left = 21;
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Command_Right")]
        public const int Command_Right = 22;
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Shortcut_Left")]
        public const int Shortcut_Left = 23;
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Shortcut_Right")]
        public const int Shortcut_Right = 24;
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Shortcut_Up")]
        public const int Shortcut_Up = 25;
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Shortcut_Down")]
        public const int Shortcut_Down = 26;
        /// <summary>
        /// Shortcut_Button_2, at 28, is the highest action ID.
        /// </summary>
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Shortcut_Button_1")]
        public const int Shortcut_Button_1 = 27;
        [ActionIdFieldInfoAttribute(categoryName = "Default", friendlyName = "Shortcut_Button_2")]
        public const int Shortcut_Button_2 = 28;
    }
}
