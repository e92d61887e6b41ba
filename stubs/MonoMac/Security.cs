// STAND-IN for MonoMac.Security, which only a Mac has: a keychain of generic password records kept
// in memory for this process, found by service and account.
using System.Collections.Generic;
using MonoMac.Foundation;

namespace MonoMac.Security
{
    public enum SecKind
    {
        GenericPassword
    }

    public enum SecStatusCode
    {
        Success = 0,
        DuplicateItem = -25299,
        ItemNotFound = -25300
    }

    public class SecRecord
    {
        public SecRecord(SecKind secKind)
        {
            Kind = secKind;
        }

        public SecKind Kind { get; }
        public string Service { get; set; }
        public string Account { get; set; }
        public string Description { get; set; }
        public string AccessGroup { get; set; }
        public NSData Generic { get; set; }
    }

    public static class SecKeyChain
    {
        private static readonly Dictionary<string, SecRecord> Records = new Dictionary<string, SecRecord>();

        /// <summary>
        /// Records match only on kind, service and account, each exactly. A query that leaves
        /// Account null finds only a record stored with a null account, whereas the keychain then
        /// matches any account.
        /// </summary>
        private static string KeyOf(SecRecord record) => record.Kind + "\n" + record.Service + "\n" + record.Account;

        public static SecStatusCode Add(SecRecord record)
        {
            lock (Records)
            {
                if (Records.ContainsKey(KeyOf(record)))
                {
                    return SecStatusCode.DuplicateItem;
                }

                Records[KeyOf(record)] = record;
                return SecStatusCode.Success;
            }
        }

        public static SecRecord QueryAsRecord(SecRecord query, out SecStatusCode result)
        {
            lock (Records)
            {
                result = Records.TryGetValue(KeyOf(query), out var record) ? SecStatusCode.Success : SecStatusCode.ItemNotFound;
                return record;
            }
        }

        public static SecStatusCode Remove(SecRecord record)
        {
            lock (Records)
            {
                return Records.Remove(KeyOf(record)) ? SecStatusCode.Success : SecStatusCode.ItemNotFound;
            }
        }
    }
}
