/*
 * Holds one note for migration: its position and size, two colors, subject, parent folder, body as
 * HTML and plain text, colored categories and last modification time. Both bodies carry the
 * LongText attribute. ExtraInfo carries NotPersistable and, unlike the string fields set to empty,
 * starts null.
 */
using mireza.Common;

using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class InternalNote : InternalValueBase, IBasicInternalItem
    {
        /// <summary>
        /// NoteColor's first member is Blue, so Color and IconColor read Blue until set, not None.
        /// </summary>
        private NoteColor m_color;
        private int m_height;
        private NoteColor m_iconColor;
        private int m_leftPosition;
        private int m_topPosition;
        private int m_widthPosition;
        private string m_htmlText = string.Empty;
        private string m_plainText = string.Empty;
        private string m_subject = string.Empty;
        private string m_parentFolder = string.Empty;
        /// <summary>
        /// Starts empty; the Categories setter can replace it, including with null.
        /// </summary>
        private List<ColoredCategory> m_coloredCategories = new List<ColoredCategory>();
        private string m_extraInfo;
        /// <summary>
        /// Never initialised, so LastModifiedTime holds default(DateTime) until assigned.
        /// </summary>
        private DateTime m_lastModification;
        private bool m_isAttachment;

        /// <summary>
        /// The only constructor, so every note needs a configuration and user id; there is no
        /// parameterless form as InternalMatter has.
        /// </summary>
        public InternalNote(Configuration configuration, string userId) : base(configuration, userId)
        {

        }

        public NoteColor Color
        {
            get => this.m_color;
            set => this.m_color = value;
        }

        public int Height
        {
            get => this.m_height;
            set => this.m_height = value;
        }

        public NoteColor IconColor
        {
            get => this.m_iconColor;
            set => this.m_iconColor = value;
        }

        public int LeftPos
        {
            get => this.m_leftPosition;
            set => this.m_leftPosition = value;
        }

        public int TopPos
        {
            get => this.m_topPosition;
            set => this.m_topPosition = value;
        }

        public int WidthPos
        {
            get => this.m_widthPosition;
            set => this.m_widthPosition = value;
        }

        [LongText(true)]
        public string BodyHtmlText
        {
            get => this.m_htmlText;
            set => this.m_htmlText = value;
        }

        [LongText(true)]
        public string BodyPlainText
        {
            get => this.m_plainText;
            set => this.m_plainText = value;
        }

        public string Subject
        {
            get => this.m_subject;
            set => this.m_subject = value;
        }

        public string ParentFolder
        {
            get => this.m_parentFolder;
            set => this.m_parentFolder = value;
        }

        public List<ColoredCategory> Categories
        {
            get => m_coloredCategories;
            set => m_coloredCategories = value;
        }

        [Common.NotPersistable]
        public string ExtraInfo
        {
            get => this.m_extraInfo;
            set => this.m_extraInfo = value;
        }

        public DateTime LastModifiedTime
        {
            get => this.m_lastModification;
            set => this.m_lastModification = value;
        }

        public bool IsAttachment
        {
            get => this.m_isAttachment;
            set => this.m_isAttachment = value;
        }

        /// <summary>
        /// Members take the values 0 to 5 in the order listed, so Blue is 0 and None is 5.
        /// Reordering them changes the number each name maps to and the default value.
        /// </summary>
        public enum NoteColor
        {
            Blue,
            Green,
            Pink,
            Yellow,
            White,
            None
        }
    }
}
