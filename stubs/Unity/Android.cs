// Stand-in for the Unity engine (UnityEngine): AndroidJavaObject/AndroidJavaClass. There is no Android here:
// the player and alert classes answer default values and log; the billing plugin answers unpaid through
// IAP's native message. Calls never throw.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        const string kBilling = "com.lanvedex.ctengine.purchase.IAP";
        internal static readonly HashSet<string> s_approved = new HashSet<string>();
        static readonly List<(int frame, string message)> s_pending = new List<(int, string)>();
        static string s_billingReceiver;

        internal readonly string m_className;

        public AndroidJavaObject(string className, params object[] args) { m_className = className; }

        public void Dispose() { }

        public T Call<T>(string methodName, params object[] args) { return Answer<T>(methodName, args); }
        public void Call(string methodName, params object[] args) { Answer<object>(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(methodName, args); }
        public void CallStatic(string methodName, params object[] args) { Answer<object>(methodName, args); }

        /// currentActivity is an object of its own; other fields answer their default.
        public T GetStatic<T>(string fieldName)
        {
            Debug.Log("AndroidJavaObject " + m_className + "." + fieldName + " (no Android here)");
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(m_className + "." + fieldName);
            return default;
        }

        T Answer<T>(string methodName, object[] args)
        {
            if (m_className != kBilling)
            {
                Debug.Log("AndroidJavaObject " + m_className + "." + methodName + "(" + string.Join(", ", args ?? new object[0]) + ") (no Android here)");
                return default;
            }
            object result = true;
            switch (methodName)
            {
                case "startService":
                    s_billingReceiver = args.Length > 0 ? args[0] as string : null;
                    break;
                case "requestProductsInfo":
                    // Every product asked for ({"skus": [...]}) is in the store, at a local price.
                    var products = new List<object>();
                    foreach (var product in JsonDocument.Parse(args[0] as string).RootElement.GetProperty("skus").EnumerateArray())
                        products.Add(new Dictionary<string, object> { { "sku", product.GetString() }, { "name", product.GetString() }, { "description", "" }, { "price", "0.99" } });
                    Reply(new Dictionary<string, object> { { "products_info", products } });
                    break;
                case "startPurchase":
                    var sku = args.Length > 0 ? args[0] as string : null;
                    bool bought = sku != null && s_approved.Remove(sku);
                    Reply(new Dictionary<string, object> { { "purchase", sku }, { "cancel", !bought } });
                    break;
                case "restorePurchases":
                    Reply(new Dictionary<string, object> { { "purchase_restore", new object[0] } });
                    break;
                case "permitsPurchases":
                    break;
                default:
                    result = null;
                    break;
            }
            return result is T t ? t : default;
        }

        static void Reply(Dictionary<string, object> message)
        {
            s_pending.Add((PlayerLoopHost.s_frame, JsonSerializer.Serialize(message)));
        }

        /// Messages queued in an earlier frame go to the receiver GameObject's on_native_iap_message.
        internal static void RunPendingCallbacks()
        {
            var due = s_pending.FindAll(p => p.frame < PlayerLoopHost.s_frame);
            s_pending.RemoveAll(p => p.frame < PlayerLoopHost.s_frame);
            foreach (var (_, message) in due)
            {
                var receiver = s_billingReceiver == null ? null : GameObject.Find(s_billingReceiver);
                if (receiver == null) Debug.LogWarning("billing: no receiver for " + message);
                else receiver.SendMessage("on_native_iap_message", message);
            }
        }

        internal static void Reset()
        {
            s_pending.Clear();
            s_approved.Clear();
            s_billingReceiver = null;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
