/*
 * Event data that carries one CascadeChangeType value, fixed at construction and exposed read-only
 * through Type.
 */
using System;

namespace RenviRen.Infrastructure
{
    public class CascadeEventArgs : EventArgs {

        CascadeChangeType type;
        public CascadeChangeType Type { get { return type; } }
        public CascadeEventArgs(CascadeChangeType type) {
            this.type = type;
        }

        public enum CascadeChangeType{
            FromLeft,
            ToLeft,
            FromRight,
            ToRight
        }
    }
}
