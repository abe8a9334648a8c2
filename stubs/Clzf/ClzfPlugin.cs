// Stand-in for the LZF compression plugin (global ClzfPlugin): raw LZF streams (the liblzf/CLZF2 format, no header). Decompress is what the game calls;
// Compress makes the same format, for the content server stand-in to serve files the game reads as compressed.
using System;
using System.Collections.Generic;

public static class ClzfPlugin
{
	public static byte[] Decompress(ref byte[] input)
	{
		var output = new List<byte>(input.Length * 2);
		var ip = 0;
		while (ip < input.Length)
		{
			int ctrl = input[ip++];
			if (ctrl < 32)
			{
				for (var i = 0; i <= ctrl; i++)
				{
					output.Add(input[ip++]);
				}
				continue;
			}
			var length = ctrl >> 5;
			if (length == 7)
			{
				length += input[ip++];
			}
			var from = output.Count - ((ctrl & 0x1f) << 8) - input[ip++] - 1;
			for (var i = 0; i < length + 2; i++)
			{
				output.Add(output[from + i]);
			}
		}
		return output.ToArray();
	}

	public static byte[] Compress(ref byte[] input)
	{
		var output = new List<byte>(input.Length);
		var literal = new List<byte>(32);
		var table = new int[1 << 14];
		var ip = 0;
		while (ip < input.Length)
		{
			if (ip + 2 < input.Length)
			{
				var hash = (int) ((uint) ((input[ip] << 16) | (input[ip + 1] << 8) | input[ip + 2]) * 2654435761u >> 18);
				var match = table[hash] - 1;
				table[hash] = ip + 1;
				var offset = ip - match - 1;
				if (match >= 0 && offset < 8192 && input[match] == input[ip] && input[match + 1] == input[ip + 1] && input[match + 2] == input[ip + 2])
				{
					var length = 3;
					var max = Math.Min(input.Length - ip, 264);
					while (length < max && input[match + length] == input[ip + length])
					{
						length++;
					}
					Flush(output, literal);
					var code = length - 2;
					output.Add((byte) ((Math.Min(code, 7) << 5) + (offset >> 8)));
					if (code >= 7)
					{
						output.Add((byte) (code - 7));
					}
					output.Add((byte) offset);
					ip += length;
					continue;
				}
			}
			literal.Add(input[ip++]);
			if (literal.Count == 32)
			{
				Flush(output, literal);
			}
		}
		Flush(output, literal);
		return output.ToArray();
	}

	private static void Flush(List<byte> output, List<byte> literal)
	{
		if (literal.Count > 0)
		{
			output.Add((byte) (literal.Count - 1));
			output.AddRange(literal);
			literal.Clear();
		}
	}
}
