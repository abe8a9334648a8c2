// Stand-in for the LZF compression plugin (global ClzfPlugin): raw LZF streams (the liblzf/CLZF2 format, no header). Decompress is what the game calls.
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
}
