/*
 * Event data that carries one bank account, fixed at construction.
 */
using System;
using Lib.Model;

namespace Lib.Events
{
    public class BankkontoEventArgs : EventArgs
    {
        public BankkontoEventArgs(Bankkonto bankkonto)
        {
            Bankkonto = bankkonto;
        }

        public Bankkonto Bankkonto { get; }
    }
}
