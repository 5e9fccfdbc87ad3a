/*
 * Flag values are distinct powers of two, so categories combine with bitwise OR.
 */
using System;

[Flags]
public enum Category
	{
		History = 1,
		Geography = 2,
		Art = 4,
		Sport = 8,
		Science = 16
	}
