/*
 * Finds the object tagged Playfield that is nearest to a 2D position, comparing x and y only and
 * skipping objects whose BlackBoard IsRopable flag is false. Returns that object's name, or an
 * empty string when none qualifies.
 */
using UnityEngine;

public static class RopeUtils
{
    public static string FindNearestRopeable(Vector2 position)
    {
        GameObject[] playfields = GameObject.FindGameObjectsWithTag("Playfield");
        string nearestName = string.Empty;
        float minDistance = float.MaxValue;

        for (int i = 0; i < playfields.Length; i++)
        {
            string playfieldName = playfields[i].transform.name;
            // Each object's transform name is used as its BlackBoard board name.
            bool isRopable = BlackBoard.Read<bool>(playfieldName, "IsRopable");
            if (!isRopable)
            {
                continue;
            }

            Vector2 position2d = playfields[i].transform.position;
            float distance = Vector3.Distance(position2d, position);
            if (distance < minDistance)
            {
                minDistance = distance;
                nearestName = playfieldName;
            }
        }

        return nearestName;
    }
}
