/*
 * Runs transitions one after another. The constructor queues them and starts the first. Each
 * completion handler unsubscribes, drops the finished transition from the queue and starts the
 * next one. An empty chain does nothing. Each next run starts inside the completion event, on the
 * thread that raised it.
 */
using System.Collections.Generic;

namespace MPDisplay2.MPDisplay2GUI
{
    class TransitionChain
    {
        private LinkedList<Transition> m_listTransitions = new LinkedList<Transition> ();

        public TransitionChain (params Transition[] transitions)
        {
            foreach (Transition tr in transitions)
            {
                m_listTransitions.AddLast (tr);
            }
            runNextTransition ();
        }

        private void runNextTransition()
        {
            if(m_listTransitions.Count == 0)
                return;
            Transition t = m_listTransitions.First.Value;
            t.TransitionCompletedEvent += onTransitionCompleted;
            t.run ();
        }

        private void onTransitionCompleted(object sender, Transition.Args e)
        {
            Transition t = (Transition)sender;

            t.TransitionCompletedEvent -= onTransitionCompleted;
            m_listTransitions.RemoveFirst ();
            runNextTransition ();
        }
    }
}
