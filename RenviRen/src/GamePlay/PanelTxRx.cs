/*
 * Drives a panel's transmit light and receive bell as paced pulses on the simulation timer. Send
 * and Receive only queue placeholder objects. On each tick, simTimer_OnTick either starts one
 * queued pulse per channel or ends the pulse in progress, raising the matching begin or end event.
 * The two channels run independently, and Unload detaches the tick handler.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Common.Helpers;
using RenviRen.Infrastructure;
using RenviRen.Simulation;
using RenviRen.Vehicles;
using RenviRen.Interlocking;
using RenviRen.UI.Buttons;

namespace RenviRen.GamePlay {
    /// <summary>
    /// Controlsclass for printer light (tx) and Bell (rx)
    /// </summary>
    public class PanelTxRx {
        public event PanelTxRxSendBegin beginSend;
        public event PanelTxRxSendEnd endSend;
        public event PanelTxRxReceiveBegin beginReceive;
        public event PanelTxRxReceiveEnd endReceive;
        private SimTimer simTimer;
        /// <summary>
        /// Queue items carry no data; only their count matters.
        /// </summary>
        private Queue<Object> tx, rx;
        private bool sending, receiving;

        public PanelTxRx(SimTimer timer) {
            rx = new Queue<Object>();
            tx = new Queue<Object>();
            simTimer = timer;
            simTimer.OnTick += simTimer_OnTick;
        }

        public void Unload() {
            simTimer.OnTick -= simTimer_OnTick;
        }

        public void Send() {
            tx.Enqueue(new Object());
        }

        public void Send(int n) {
            for (var i = 0; i < n; i++) {
                tx.Enqueue(new Object());
            }
        }

        public void Receive() {
            rx.Enqueue(new Object());
        }

        /// <summary>
        /// Begin and end alternate tick by tick. Send(2) gives begin on tick 1, end on tick 2,
        /// begin on tick 3 and end on tick 4, because a busy channel takes the else branch even
        /// while items are waiting.
        /// </summary>
        private void simTimer_OnTick(object sender, EventArgs e) {
            if (tx.Count > 0 && !sending) {
                BeginSend();
            } else if (sending) {
                EndSend();
            }
            if (rx.Count > 0 && !receiving) {
                BeginReceive();
            } else if (receiving) {
                EndReceive();
            }
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e) {
        }

        private void BeginSend() {
            // The item is dequeued even without a beginSend subscriber; that pulse is then dropped
            // and sending stays false.
            tx.Dequeue();
            if (beginSend != null) {
                sending = true;
                beginSend();
            }
        }

        private void BeginReceive() {
            rx.Dequeue();
            if (beginReceive != null) {
                receiving = true;
                beginReceive();
            }
        }

        private void EndSend() {
            if (endSend != null) {
                sending = false;
                endSend();
            }
        }

        private void EndReceive() {
            if (endReceive != null) {
                receiving = false;
                endReceive();
            }
        }
    }
}
