// Stand-in for PlayMaker: the PlayMakerFSM component that runs an Fsm on its GameObject.
//
// Building an FSM in code (host):
//   var fsm = go.AddComponent<PlayMakerFSM>();
//   fsm.Fsm.AddState("Idle").AddTransition("ON_GAME_STARTED", "Remove");
//   fsm.Fsm.AddState("Remove", new FSM_RemoveRoof { go = roof }).AddTransition(Fsm.FinishedEvent, "Done");
//   fsm.Fsm.AddState("Done");
// On Start every action gets Awake(), then the first state added is entered: its actions get OnEnter(), then OnUpdate()
// each frame until they call Finish(); once all of a state's actions have finished the FSM sends "FINISHED".
// SendEvent(name) / Fsm.Event(name) follow the active state's transition for that event (other events are
// ignored), calling OnExit() on the old state's actions and entering the new state.
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    Fsm fsm;

    public Fsm Fsm
    {
        get { return fsm ?? (fsm = new Fsm(this)); }
    }

    public void SendEvent(string eventName)
    {
        Fsm.Event(eventName);
    }

    void Start()
    {
        Fsm.Start();
    }

    void Update()
    {
        Fsm.Update();
    }
}
