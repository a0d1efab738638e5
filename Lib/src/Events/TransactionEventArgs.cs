/*
 * Passes a database connection and its transaction to handlers together. Both are set once in the
 * constructor and are read-only afterwards.
 */
using System;
using System.Data;

namespace Lib.Events;
public class TransactionEventArgs : EventArgs
{
    public TransactionEventArgs(IDbConnection connection, IDbTransaction transaction)
    {
        Transaction = transaction;
        Connection = connection;
    }

    public IDbConnection Connection { get; }
    public IDbTransaction Transaction { get; }
}
