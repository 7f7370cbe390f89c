using System;
using System.Collections.Generic;

namespace StateMachine
{
    public class State<T>
    {
        public T Value { get; private set; }

        public static implicit operator State<T>(T value)
        {
            return new State<T> { Value = value };
        }
    }

    // A state machine written as an iterator: each yield is a state, and the event that moves it on is read through the function it is given.
    public class StateMachine<TState, TEvent>
    {
        private IEnumerator<State<TState>> machine;
        private Action<TState, TState, TEvent> onChange;
        private TEvent currentEvent;

        public StateMachine(Func<Func<TEvent>, IEnumerator<State<TState>>> machine, Action<TState, TState, TEvent> onChange)
        {
            this.onChange = onChange;
            this.machine = machine(() => currentEvent);
            this.machine.MoveNext();
        }

        public TState CurrentState
        {
            get { return machine.Current.Value; }
        }

        public void SendEvent(TEvent e)
        {
            TState from = CurrentState;
            currentEvent = e;
            machine.MoveNext();
            onChange(from, CurrentState, e);
        }
    }
}
