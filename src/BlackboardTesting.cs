/*
 * Each frame rebuilds the inspector-visible Boards array from BlackBoard: one Board for each board
 * name, holding that board's field names, so the array mirrors BlackBoard's current contents.
 */
using UnityEngine;


class BlackboardTesting : PlayfieldComponent
{
    [System.Serializable]
    public class Board
    {
        public string name;
        public string[] fields;
    }

    public Board[] Boards;

    private void Update()
    {
        string[] allNames = BlackBoard.GetAllBoardNames();

        Boards = new Board[allNames.Length];
        for (int i = 0; i < Boards.Length; i++)
        {
            Boards[i] = new Board();
            Boards[i].name = allNames[i];
            Boards[i].fields = BlackBoard.GetAllFieldsFromBoard(allNames[i]);
        }
    }
}
