/*
 * Static helpers that show or hide the system cursor through Unity's Cursor.visible.
 */
using UnityEngine;

namespace SolreTec.Common.Tools
{
    public static class CursorUtils
    {
        public static void EnableCursor()
        { 
            Cursor.visible = true; 
        }
        public static void DisableCursor()
        { 
            Cursor.visible = false; 
        }
    }
}
