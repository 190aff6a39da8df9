/*
 * Event data that carries a byte payload and a handled flag. Each property reads and writes its
 * internal field directly, so setting a value through the field or the property has the same
 * effect.
 */
using System;

namespace App
{
    internal class PayloadEventArgs : System.EventArgs
    {
        internal byte[] PayloadBytes;
        internal bool IsHandled = false;

        internal PayloadEventArgs(byte[] payloadBytes)
        {
            this.PayloadBytes = payloadBytes;
        }

        public byte[] Payload
        {
            get { return PayloadBytes; }
            set { PayloadBytes = value; }
        }

        public bool Handled
        {
            get { return IsHandled; }
            set { IsHandled = value; }
        }
    }
}
