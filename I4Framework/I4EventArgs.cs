using System;

namespace I4Framework
{
    /// <summary>
    /// What the host gives the apps' I4EventInitialize at each of its events (Status), and what a
    /// failed download reports (Status plus the error as Data).
    /// </summary>
    public class I4EventArgs : EventArgs
    {
        public I4EventArgs(Define.Status status, object data = null)
        {
            Status = status;
            Data = data;
        }

        public Define.Status Status { get; }

        public object Data { get; }
    }

    /// <summary>Account data of one kind that has arrived for an account: ItemCount items to fetch.</summary>
    public class AccountDataEventArgs : EventArgs
    {
        public AccountDataEventArgs(string brokerID, string account, int dataType, int itemCount)
        {
            BrokerID = brokerID;
            Account = account;
            DataType = dataType;
            ItemCount = itemCount;
        }

        public string BrokerID { get; }

        public string Account { get; }

        public int DataType { get; }

        public int ItemCount { get; }
    }
}
