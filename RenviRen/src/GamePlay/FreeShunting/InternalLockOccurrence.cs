/*
 * Timeline occurrence that, when executed, runs the base Execute and then sets the stored
 * InternalLock's LightState, which raises onLightChange only if the state changes. The copy
 * constructor shares the lock and state while the base copy draws a new random delay.
 */
using System;

namespace RenviRen.GamePlay.FreeShunting
{
    /// <summary>
    /// this occurrance sets the light state of an internal lock
    /// </summary>
    internal class InternalLockOccurrence : Occurrence
    {
        internal InternalLock.State State { get; set; }
        internal InternalLock Lock { get; private set; }
        internal InternalLockOccurrence(InternalLock Lock, InternalLock.State state, int timeoffset, int randomoffset, Random random)
            : base(timeoffset, randomoffset,  random)
        {

            this.Lock = Lock;
           
            this.State = state;
        }
        internal InternalLockOccurrence(InternalLockOccurrence toCopy)
            : base(toCopy)
        {
            this.Lock = toCopy.Lock;
            this.State = toCopy.State;
        }
    
        public override void Execute()
        {
            base.Execute();
            Lock.LightState = State;
        }
   }

}
