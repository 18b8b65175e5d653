/*
 * Serializable wrapper around a single int array.
 */
using System;

[Serializable]
public class ArrayIndexes
{
	public int[] indexes;
}
