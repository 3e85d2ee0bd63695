/*
 * Queues switch throws and releases them from the head of the list. Both Add and every tick of the
 * simulation timer try to release them. Disconnect is the only place that unsubscribes from the
 * timer. Save writes the queue into the core save data as a string, and Load rebuilds it from that
 * string.
 */
using System;
using System.Collections.Generic;
using RenviRen.Infrastructure;
using RenviRen.Serialization;

namespace RenviRen.Simulation
{
    /// <summary>
    /// The switch run chain: the switches a route or a throw asks for are thrown one after
    /// another, the next one when no switch is running any more. With the chain disabled they are
    /// all thrown at once. A switch asked for again keeps its place with its newest state.
    /// </summary>
    public class SwitchThrowChain
    {
        private readonly Sim simulation;
        private readonly List<KeyValuePair<Switch, Switch.State>> chain = new List<KeyValuePair<Switch, Switch.State>>();

        public bool Disabled { get; set; }

        public SwitchThrowChain(Sim simulation)
        {
            this.simulation = simulation;
            simulation.timer.OnTick += timer_OnTick;
        }

        public void Add(Switch sw, Switch.State state)
        {
            // A switch that is already waiting keeps its place and only its state changes. For
            // example, [W1=Reverse, W2=Normal] plus Add(W1, Normal) gives [W1=Normal, W2=Normal].
            int index = chain.FindIndex(p => p.Key == sw);
            if (index >= 0)
            {
                chain[index] = new KeyValuePair<Switch, Switch.State>(sw, state);
            }
            else
            {
                chain.Add(new KeyValuePair<Switch, Switch.State>(sw, state));
            }
            // Tries at once, so a throw that may go now does not wait for the next tick.
            ThrowNext();
        }

        public void Remove(Switch sw)
        {
            chain.RemoveAll(p => p.Key == sw);
        }

        private void timer_OnTick(object sender, EventArgs e)
        {
            ThrowNext();
        }

        private void ThrowNext()
        {
            // The condition is checked again before each entry. When Disabled is set, one call
            // empties the whole list.
            while (chain.Count > 0 && (Disabled || simulation.SwitchesRunningCounter == 0))
            {
                Switch sw = chain[0].Key;
                Switch.State state = chain[0].Value;
                chain.RemoveAt(0);
                // An entry already commanded to that state is dropped without a throw, and the
                // loop goes straight on to the next one.
                if (sw.CommandedState == state)
                {
                    continue;
                }
                sw.CommandedState = state;
                // Normal gives GoingToNormal; every other state gives GoingToReverse.
                sw.SwitchStateRealLife = state == Switch.State.Normal ? Switch.State.GoingToNormal : Switch.State.GoingToReverse;
                sw.DesiredState = state;
            }
        }

        /// <summary>
        /// The waiting switches are saved as "description=state" pairs separated by ';'.
        /// </summary>
        public void Save(SimLoadSave saveObj)
        {
            List<string> items = new List<string>();
            foreach (KeyValuePair<Switch, Switch.State> p in chain)
            {
                // The state is written as its enum number. A switch described as W5 whose state
                // has number 1 gives "W5=1".
                items.Add(p.Key.Description + "=" + (int)p.Value);
            }
            saveObj.coreSimData.SwitchThrowChainData = string.Join(";", items.ToArray());
            saveObj.coreSimData.SwitchThrowChainDisabled = Disabled;
        }

        public void Load(SimLoadSave saveObj, Sim sim)
        {
            Disabled = saveObj.coreSimData.SwitchThrowChainDisabled;
            // Clearing first discards anything queued before the load. An empty string then leaves
            // the chain empty.
            chain.Clear();
            if (string.IsNullOrEmpty(saveObj.coreSimData.SwitchThrowChainData))
            {
                return;
            }
            foreach (string item in saveObj.coreSimData.SwitchThrowChainData.Split(';'))
            {
                // Splitting at the last '=' keeps a description that contains '=' whole.
                int split = item.LastIndexOf('=');
                Switch sw = sim.SwitchByName(item.Substring(0, split));
                // An entry whose switch is not found is dropped from the restored chain.
                if (sw != null)
                {
                    chain.Add(new KeyValuePair<Switch, Switch.State>(sw, (Switch.State)int.Parse(item.Substring(split + 1))));
                }
            }
        }

        public void Disconnect()
        {
            simulation.timer.OnTick -= timer_OnTick;
            chain.Clear();
        }
    }
}
