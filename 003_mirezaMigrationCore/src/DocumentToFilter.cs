/*
 * A mutable record of one item's attributes (message and user ids, folder flag, title, extension,
 * MIME type, creation and modification times), exposed as plain get/set properties that neither
 * validate nor derive values.
 */
using System;

namespace mireza.Migration.Core {

  public class DocumentToFilter {

    /// <summary>
    /// String fields stay null until assigned, and every setter accepts null.
    /// </summary>
    string mMessageId;
    string mUserId;
    /// <summary>
    /// Defaults to false.
    /// </summary>
    bool mIsFolder;
    string mTitle;
    string mExtension;
    string mMimeType;
    /// <summary>
    /// Both DateTime fields hold DateTime.MinValue until set.
    /// </summary>
    DateTime mLastModified;
    DateTime mCreated;

    public string MessageId
    {
      get
      {
        return mMessageId;
      }

      set
      {
        mMessageId = value;
      }
    }

    public string UserId
    {
      get
      {
        return mUserId;
      }

      set
      {
        mUserId = value;
      }
    }

    public bool IsFolder
    {
      get
      {
        return mIsFolder;
      }

      set
      {
        mIsFolder = value;
      }
    }

    public string Title
    {
      get
      {
        return mTitle;
      }

      set
      {
        mTitle = value;
      }
    }

    public string Extension
    {
      get
      {
        return mExtension;
      }

      set
      {
        mExtension = value;
      }
    }

    /// <summary>
    /// Stored independently of Extension; nothing checks that the two agree.
    /// </summary>
    public string MimeType
    {
      get
      {
        return mMimeType;
      }

      set
      {
        mMimeType = value;
      }
    }

    public DateTime LastModified
    {
      get
      {
        return mLastModified;
      }

      set
      {
        mLastModified = value;
      }
    }

    public DateTime Created
    {
      get
      {
        return mCreated;
      }

      set
      {
        mCreated = value;
      }
    }
  }
}
