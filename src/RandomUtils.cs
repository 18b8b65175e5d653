/*
 * Produces a shuffled permutation of 0 to length-1 with Fisher-Yates swaps, and a random sign of
 * plus or minus one.
 */
using UnityEngine;

public static class RandomUtils
{
    public static int[] GetRandomOrder(int length)
    {
        int[] array = new int[length];
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = i;
        }

        for (int last = length - 1; last > 0; last--)
        {
            // Integer Random.Range excludes its upper bound, so last + 1 lets an element keep its
            // place.
            int r = Random.Range(0, last + 1);
            int tmp = array[r];
            array[r] = array[last];
            array[last] = tmp;
        }

        return array;
    }

    public static float RandomSign()
    {
        return (Random.Range(0f, 1f) > 0.5f) ? -1f : 1f;
    }
}
