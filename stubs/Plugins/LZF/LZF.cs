// Stand-in for the LZF library (global static class LZF): Decompress(byte[]), which
// src/Framework/IO/FilePackReader.cs calls on a pack entry stored compressed. It does the real
// decompression of the classic liblzf format. The pack does not store the unpacked size, so the
// output buffer starts at twice the input and doubles as needed.
//   ctrl < 32:  a literal run; the next ctrl + 1 bytes are copied as they are.
//   ctrl >= 32: a back-reference of (ctrl >> 5) + 2 bytes, where a length field of 7 takes one
//               more length byte; it starts ((ctrl & 0x1f) << 8) + next byte + 1 bytes back in
//               the output, and may overlap what it writes.
using System;
using System.IO;

public static class LZF
{
	// Throws InvalidDataException when the input ends inside a run or a reference points before
	// the start of the output.
	public static byte[] Decompress(byte[] input)
	{
		byte[] output = new byte[Math.Max(16, input.Length * 2)];
		int ip = 0;
		int op = 0;

		while (ip < input.Length)
		{
			int ctrl = input[ip++];

			if (ctrl < 32)
			{
				int length = ctrl + 1;
				if (ip + length > input.Length)
					throw new InvalidDataException("LZF: literal run past the end of the input");
				output = Ensure(output, op + length);
				Buffer.BlockCopy(input, ip, output, op, length);
				ip += length;
				op += length;
			}
			else
			{
				int length = ctrl >> 5;
				if (length == 7)
				{
					if (ip >= input.Length)
						throw new InvalidDataException("LZF: back-reference past the end of the input");
					length += input[ip++];
				}
				length += 2;

				if (ip >= input.Length)
					throw new InvalidDataException("LZF: back-reference past the end of the input");
				int from = op - ((ctrl & 0x1f) << 8) - input[ip++] - 1;
				if (from < 0)
					throw new InvalidDataException("LZF: back-reference before the start of the output");

				output = Ensure(output, op + length);
				for (int i = 0; i < length; i++)
					output[op++] = output[from++];
			}
		}

		byte[] result = new byte[op];
		Buffer.BlockCopy(output, 0, result, 0, op);
		return result;
	}

	private static byte[] Ensure(byte[] buffer, int needed)
	{
		if (needed <= buffer.Length)
			return buffer;
		int size = buffer.Length;
		while (size < needed)
			size *= 2;
		byte[] grown = new byte[size];
		Buffer.BlockCopy(buffer, 0, grown, 0, buffer.Length);
		return grown;
	}
}
