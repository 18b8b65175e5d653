using System.Collections.Generic; //for queue
using System.Collections;
using System;
using UnityEngine;

public class TalkingHeadControl : GameScript {

    [Serializable]
    public class TalkingHeadControlEntry {
        public string dialogueName;             // Id of the dialogue (i.e. "mondo_welcome")
        public string domain;                   // Playmaker event domain
        public string message;                  // Playement event message
        public int priority;
        public TalkingHeadControlFilter filter;    // Filter that needs to be true to run this dialogue
        public bool showDuringTutorial;         // Run during tutorial level?
        public TalkingHeadDialog.Name talker;                // The talker
        public string dialogue;                 // The dialogue for this entry
        public float lastRunTime;               // Last time this dialogue was run
        public bool alwaysShow;                 // Show even if it was the last dialogue run
    }
    public enum TalkingHeadControlFilter {
        None,
        TestFilter
    }

    public TalkingHeadControlEntry[] talkingheadControlMap;
    private Hashtable talkingHeadControlMapByName;

    private TalkingHeadControlEntry currentlyRunningEntry;
    private TalkingHeadControlEntry lastRunEntry;

    private string currentlyRunningDialogueName = string.Empty;
    private bool dialogueIsRunning = false;
    private Queue<string> dialogueQueue;

    private TalkingHeadDialog dynamicDialog;

    private void Start() {

        // Init
        base.Start();
        // Both collections are created before the map is walked, because the loop below fills the
        // hashtable.
        dialogueQueue = new Queue<string>( );
        talkingHeadControlMapByName = new Hashtable();

        // Init control map
        if (talkingheadControlMap.Length > 0) {
			for (int i = 0; i < talkingheadControlMap.Length; i++) {

                // Load current entry
			 	TalkingHeadControlEntry currentEntry = talkingheadControlMap[i];
				// Negative infinity marks the entry as never having been shown.
				currentEntry.lastRunTime = float.NegativeInfinity;

                // Replace end of line characters
                currentEntry.dialogue = currentEntry.dialogue.Replace("\\n", "\n");

                // Subscribe playmaker event
                Subscribe(currentEntry.domain, 
                          currentEntry.message,
                          ControlCallback );

                // Cache in hashtable
                if (!talkingHeadControlMapByName.ContainsKey(currentEntry.dialogueName)) {
                    // When two entries share a dialogueName, the first one kept in the name lookup
                    // wins.
                    talkingHeadControlMapByName.Add(currentEntry.dialogueName, currentEntry);
                }
                else {
                    Debug.LogWarning("Duplicate talking head control map key " + currentEntry.dialogueName + " => skipped");
                }
            }
        }

        // Load dynamic dialogue
        dynamicDialog = transform.Find("dialogue_dynamic").GetComponent< TalkingHeadDialog >();

        // Subscribe
        Subscribe("DialogueControl", "RunDialogueByName", RunDialogueByName);
        Subscribe("DialogueControl", "DialogueRequest", DialogueRequest);
        Subscribe("DialogueControl", "DialogueDidStart", DialogueDidStart);
        Subscribe("DialogueControl", "DialogueDidFinish", DialogueDidFinish);
    }

    private void RunDialogueByName(Subscription subscription) {
        RunDialogueByName(subscription.data[0].Read<string>());
    }    

    private void DynamicDialogue(Subscription subscription) {

        // Fetch dialogue 
        string dialogue = subscription.data[0].Read<string>();

        // Init dynamic dialog
        dynamicDialog.dialogueType = TalkingHeadDialog.DialogueType.SingleRandomComment;
        dynamicDialog.entries[0].dialog = dialogue;

        // Request and run dialogue
        SendMessage("DialogueControl", "DialogueRequest", "dynamic");
    }

    private void DialogueDidStart( Subscription subscription ) {
        
        // Fetch parameters4
        string dialogName = subscription.data[0].Read<string>( );

        // Deactivate running dialogue
        if( dialogueIsRunning ) {
            // Only one dialogue may run at a time, so the previous dialogue is closed before the
            // new one is recorded.
            SendMessage( currentlyRunningDialogueName, "Deactivate" );
        }
        // Save name
        currentlyRunningDialogueName = dialogName;

        // Init run flag
        dialogueIsRunning = true;
    }

    private void DialogueDidFinish(Subscription subscription) {

        // Fetch parameters
        string dialogName = subscription.data[0].Read<string>( );

        // Check for some security
        if( dialogName == currentlyRunningDialogueName ) { 
            // Reset current entry
            currentlyRunningEntry = null;

            // Dialogue is not running
            dialogueIsRunning = false;

            // Run the next queued dialogue
            if (dialogueQueue.Count > 0) SendMessage(dialogueQueue.Dequeue(), "Run");
        }
    }

    private void DialogueRequest(Subscription subscription) {

        // Fetch parameters
        string dialogName = subscription.data[0].Read<string>( );

        // Try to run directly without queueing
        if( dialogueIsRunning ) {

            // Add to queue
            dialogueQueue.Enqueue(dialogName);
            // Queues the request and closes the current dialogue; DialogueDidFinish then runs it.
            SendMessage(currentlyRunningDialogueName, "Deactivate");

        } else {
            // Start dialogue
            SendMessage(dialogName, "Run");
        }
    }

    #region Filter Methods

    private bool TestFilter(Subscription sub) {

        // For testing purposes, always passes
        return true;
    }

    #endregion

    private void RunOrQueueDialogue( TalkingHeadControlEntry entry) {

        // Fetch current level par
        float parTime    = BlackBoard.Read<float>("Game", "LevelParTime");
        int rewardLimit1 = BlackBoard.Read<int>("Game", "LevelRewardLimit_1");
        int rewardLimit2 = BlackBoard.Read<int>("Game", "LevelRewardLimit_2");
        int rewardLimit3 = BlackBoard.Read<int>("Game", "LevelRewardLimit_3");
        int chapter      = BlackBoard.Read<int>("Game", "Chapter");
        int level        = BlackBoard.Read<int>("Game", "Level");

        // Level dispaly name
        string levelDisplayName  = chapter.ToString() + "-" + level.ToString();  

        string dialogue = entry.dialogue;

        // %p is par time truncated to whole units, and %h is half of it. A par of 45.7 gives 45
        // and 22.
        dialogue = dialogue.Replace("%p", ((int)parTime).ToString());
        dialogue = dialogue.Replace("%h", ((int)(parTime / 2)).ToString());
        dialogue = dialogue.Replace("%1", rewardLimit1.ToString());
        dialogue = dialogue.Replace("%2", rewardLimit2.ToString());
        dialogue = dialogue.Replace("%3", rewardLimit3.ToString());
        // %c is chapter-level, so chapter 2, level 5 gives "2-5".
        dialogue = dialogue.Replace("%c", levelDisplayName);

        dynamicDialog.dialogueType = TalkingHeadDialog.DialogueType.SingleRandomComment;
        dynamicDialog.entries[0].dialog = dialogue;
        dynamicDialog.entries[0].name   = entry.talker;

        // A tutorial entry stays 10 seconds unskippable; any other entry has no unskippable delay.
        dynamicDialog.entries[0].unskipableDelay = entry.showDuringTutorial ? 10f : 0f;

        dynamicDialog.Clear();
        dynamicDialog.Run();

        // Save last run time and entry
        entry.lastRunTime = Time.time;
        lastRunEntry = entry;
    }

    private void RunDialogueByName( string name ) {

        // An unknown name finds no entry and runs nothing
        TalkingHeadControlEntry entry = (TalkingHeadControlEntry)talkingHeadControlMapByName[name];
        if (entry != null) RunOrQueueDialogue(entry);
    }

    #region Playmaker Receiving Method
    /// <summary>
    /// Only the first map entry that matches the event's domain and message is used. Later
    /// duplicates never fire.
    /// </summary>
    private void ControlCallback(Subscription sub) {

        // Test priority condition
        bool filterEvaluatesTrue = true;   

        // Fetch game tutorial flag
        bool gameIsTutorial = BlackBoard.Read<bool>("Game", "TutorialLevel");
        
        // Search dialogue control entry
        TalkingHeadControlEntry entry = null;

        if (talkingheadControlMap.Length > 0) {
            for (int i = 0; i < talkingheadControlMap.Length; i++) {

                // Get entry
                TalkingHeadControlEntry currentEntry = talkingheadControlMap[i];

                // Compare domain and message
                if (currentEntry.domain == sub.domain && currentEntry.message == sub.message) {
                    entry = currentEntry;
                    break;
                }
            }
        }

        // Test filter type if entry is not null, if no filter is set, go ahead and run dialogue
        if(( entry != null ) && ( entry.filter != TalkingHeadControlFilter.None )) {

            // Test each filter type
            switch( entry.filter ) {

                case TalkingHeadControlFilter.TestFilter:

                    // Update filter evaluation
                    filterEvaluatesTrue = TestFilter(sub);
                    break;
            }
        } else {
            filterEvaluatesTrue = true;
        }

        // Don't run dialogue if in tutorial mode
        if( gameIsTutorial && !entry.showDuringTutorial ) {
            filterEvaluatesTrue = false;
        }
        
        // Run dialogue as needed
        if( entry != null && filterEvaluatesTrue ) {

            // Abort if dialogue was run previous dialogue was equal
            if( (entry != lastRunEntry) || entry.alwaysShow ) {

                // Request dialogue
                RunOrQueueDialogue( entry );
            }
        }
    }
    #endregion
}
