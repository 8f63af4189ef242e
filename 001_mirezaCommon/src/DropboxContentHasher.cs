using System;
using System.IO;
using System.Security.Cryptography;

namespace mireza.Common
{
    /// <summary>
    /// Dropbox uses a special <code>content_hash</code> field
    /// in the metadata. Its definition is designed detect any changes to the file
    /// content, while also being efficient for the Dropbox servers to compute and
    /// being fast to verify for desktop clients. Here are some links in case you're
    /// interested:
    /// https://www.dropbox.com/developers/core/docs#metadata-details
    /// http://blogs.dropbox.com/developers/2014/05/nearestly-detecting-file-changes-with-dropbox/
    /// 
    /// We can use this subclass of HashAlgorithm as a convenient way to compute the
    /// <code>content_hash</code> of a file.
    /// </summary>
    public class DropboxContentHasher : HashAlgorithm
    {
        private SHA256 overallHasher;
        private SHA256 blockHasher;
        /// <summary>
        /// Bytes already fed into the current block; always between 0 and BLOCK_SIZE.
        /// </summary>
        private int blockPos;

        public static DropboxContentHasher Create()
        {
            return new DropboxContentHasher();
        }

        /// <summary>
        /// 4 &lt;&lt; 20 = 4,194,304 bytes.
        /// </summary>
        public const int BLOCK_SIZE = 4 << 20; // 4 MB

        public DropboxContentHasher()
            : this(SHA256.Create(), SHA256.Create(), 0)
        {
        }

        /// <summary>
        /// The blockPos parameter lets hashing resume partway through a block.
        /// </summary>
        public DropboxContentHasher(SHA256 overallHasher, SHA256 blockHasher, int blockPos)
        {
            this.overallHasher = overallHasher;
            this.blockHasher = blockHasher;
            this.blockPos = blockPos;
        }

        public override int HashSize
        {
            get
            {
                return overallHasher.HashSize;
            }
        }

        /// <summary>
        /// Input is cut at 4 MB boundaries regardless of how it arrives in chunks. A full block is
        /// closed only when more data follows, so 10 MB hashes as blocks of 4, 4 and 2 MB.
        /// </summary>
        protected override void HashCore(byte[] input, int offset, int len)
        {
            var end = offset + len;
            while (offset < end)
            {
                if (blockPos == BLOCK_SIZE)
                {
                    // If we're at a block boundary, finish the current block
                    // and add its hash to the overall hash
                    CompleteUpBlock();
                }

                // Try to fill up the current block
                var amountToCopy = BLOCK_SIZE - blockPos;
                var actualAmountToCopy = Math.Min(end, offset + amountToCopy) - offset;
                blockHasher.TransformBlock(input, offset, actualAmountToCopy, input, offset);
                blockPos += actualAmountToCopy;
                offset += actualAmountToCopy;
            }
        }

        /// <summary>
        /// Empty input closes no block, so the result is SHA-256 over zero bytes.
        /// </summary>
        protected override byte[] HashFinal()
        {
            if (blockPos > 0)
            {
                CompleteUpBlock();
            }
            overallHasher.TransformFinalBlock(new byte[0], 0, 0);
            return overallHasher.Hash;
        }

        /// <summary>
        /// Finishes up the work for the current block.
        /// </summary>
        private void CompleteUpBlock()
        {
            blockHasher.TransformFinalBlock(new byte[0], 0, 0);
            var blockChecksum = blockHasher.Hash;
            // Hash must be read before Initialize resets the block hasher for the next block.
            blockHasher.Initialize();
            overallHasher.TransformBlock(blockChecksum, 0, blockChecksum.Length, blockChecksum, 0);
            blockPos = 0;
        }

        /// <summary>
        /// Resets internal state.
        /// 
        /// So you can use this object for multiple different hashes.
        /// </summary>
        public override void Initialize()
        {
            blockHasher.Initialize();
            overallHasher.Initialize();
            blockPos = 0;
        }
    }
}
