/*
 * Plain data holders for a migrated document's comments. DocumentComment and DocumentCommentReply
 * share author, created and modified dates and content through DocumentCommentBase, and a comment
 * holds its replies in a list. No logic is attached, and every property can be set.
 */
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Class for storing comments for a migrated document
    /// </summary>
    public class DocumentComment : DocumentCommentBase
    {
        public string Anchor { get; set; }

        public string CommentId { get; set; }

        /// <summary>
        /// Not initialised here, so it is null until a caller assigns a list.
        /// </summary>
        public List<DocumentCommentReply> Replies { get; set; }
        
        public string Status { get; set; }

        public ContextData Context { get; set; }
    }
    public class DocumentCommentBase
    {
        public DocumentCommentUser Author { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime ModifiedDate { get; set; }

        public string Content { get; set; }
    }

    public class DocumentCommentReply : DocumentCommentBase
    {
        public string ReplyId { get; set; }

        // The type of action
        public string Verb { get; set; }
    }

    public class DocumentCommentUser
    {
        public string DisplayName { get; set; }

        public string EmailAddress { get; set; }
    }

}
