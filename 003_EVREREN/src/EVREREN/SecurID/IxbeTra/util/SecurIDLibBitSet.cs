using System.Diagnostics.CodeAnalysis;

namespace EVREREN.SecurID.IxbeTra.util;

//A nibble is 4 bits
//A byte is 2 nibbles (1001 0100)
internal class SecurIDLibBitSet
{
    /// <summary>
    /// Bit 0 holds the most significant bit of the first input byte.
    /// </summary>
    readonly bool[] _bit;
    readonly int _bitSetSize;

    public SecurIDLibBitSet()
    {
        _bitSetSize = 128;
        _bit = new bool[_bitSetSize];
        Reset();
    }

    public SecurIDLibBitSet(int size)
    {
        _bitSetSize = size;
        _bit = new bool[_bitSetSize];
        Reset();
    }

    public void Reset()
    {
        for (int i = 0; i < _bitSetSize; i++)
            _bit[i] = false;
    }

    [ExcludeFromCodeCoverage] //Not currently using
    public int GetLength()
    {
        return _bitSetSize;
    }

    public void Set(int i)
    {
        _bit[i] = true;
    }

    [ExcludeFromCodeCoverage]//Not currently use clear
    public void Clear(int i)
    {
        _bit[i] = false;
    }

    public bool IsSet(int i)
    {
        return _bit[i];
    }

    /// <summary>
    /// The input needs enough bytes to hold numbits bits. Null is returned on failure rather than
    /// an exception.
    /// </summary>
    public static SecurIDLibBitSet? ByteArrayToBitSet(byte[] input, int numbits)
    {
        if (input == null || input.Length < (numbits + 7) / 8)
        {
            return null;
        }

        SecurIDLibBitSet returnSet = new SecurIDLibBitSet(numbits);

        int idx = 0;
        //Mask to bit, begin at 128
        int mask = 128;
        // Byte values are never negative in C#, so this adjustment never changes anything.
        int temp = input[0];
        if (temp < 0)
        {
            temp += 256;
        }

        for (int i = 0; i < numbits; i++)
        {
            if (temp >= mask)
            {
                returnSet.Set(i);
                temp -= mask;
            }

            mask /= 2;
            // After the eighth bit of a byte the next byte is loaded, unless no bits remain to be
            // read.
            if (mask == 0 && i + 1 < numbits)
            {
                mask = 128;
                ++idx;
                temp = input[idx];
                if (temp < 0)
                {
                    temp += 256;
                }
            }
        }

        return returnSet;
    }

    [ExcludeFromCodeCoverage] //for debugging only so no test coverage necessary
    public override string ToString()
    {
        string sOut = _bitSetSize.ToString() + ": ";
        for (int i = 0; i < _bitSetSize; i++)
        {
            if (i % 4 == 0)
            {
                sOut += " ";
            }

            if (IsSet(i))
                sOut += "1";
            else
                sOut += "0";

        }
        return sOut;
    }

    [ExcludeFromCodeCoverage] //for debugging only so no test coverage necessary
    public string ToString(int start, int numbits)
    {
        string sOut = numbits.ToString() + ": ";
        if (start + numbits <= _bitSetSize)
        {
            for (int i = start; i < start + numbits; i++)
            {
                if (i % 4 == 0)
                {
                    sOut += " ";
                }

                if (IsSet(i))
                    sOut += "1";
                else
                    sOut += "0";
            }
        }
        return sOut;
    }

    /// <summary>
    /// Get byte array representation of a bit set
    /// </summary>
    /// <param name="startbit">the first bit to read</param>
    /// <param name="numbits">the number of bits to read</param>
    /// <returns>the bits packed into bytes, most significant bit first</returns>
    public byte[] GetBytes(int startbit, int numbits)
    {
        // Rounds up to whole bytes. For example, 12 bits give 2 bytes, with the last four bits
        // left as zero.
        int size = numbits / 8;
        if (numbits % 8 > 0)
            size++;
        byte[] outputBytes = new byte[size];

        int count = 0;//byte counts 0 - (size-1)
        int mask = 128;
        // Reading stops at the end of the set, and any bytes left over stay zero.
        for (int i = startbit; numbits > 0 && i < _bitSetSize; numbits--)
        {
            if (mask == 0)
            {
                count++;
                mask = 128;
            }

            if (_bit[i++])
            {
                outputBytes[count] += (byte)mask;
            }
            mask /= 2;
        }
        return outputBytes;
    }

}
