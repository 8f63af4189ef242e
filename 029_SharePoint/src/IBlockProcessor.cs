/*
 * Contract for a block transform that writes processed input to an output buffer, with randomness
 * supplied by the caller.
 */
using System.Security.Cryptography;

internal interface IBlockProcessor
{
    int GetBlockSize();

    int GetOutputSize();

    int ProcessBlock(byte[] input, int inputOffset, int length, byte[] output, int outputOffset, RandomNumberGenerator random);
}
