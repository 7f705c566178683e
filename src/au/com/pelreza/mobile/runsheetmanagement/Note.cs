/*
 * Holds one free-text note attached to a docket, with a numeric id and a separate string
 * identifier; all three properties pass values straight through.
 */
using System;

namespace au.com.pelreza.mobile.runsheetmanagement
{
    [Serializable]
    public class Note
    {
        private int noteId;
        private String text;
        private String noteUID;

        public int NoteId
        {
            get { return noteId; }
            set { noteId = value; }
        }

        public String Text
        {
            get { return text; }
            set { text = value; }
        }

        public String NoteUID
        {
            get { return noteUID; }
            set { noteUID = value; }
        }
    }
}
