/*
 * Wraps in-app purchases on Android by calling static methods of a native Java IAP class through
 * AndroidJavaClass, and takes the replies as JSON strings in on_native_iap_message. Each public
 * request stores its completion in a field, one field per request kind, then calls the native
 * side. The message handler parses a reply and invokes and clears whichever completions it
 * answers. Start hands the native service this GameObject's name as the receiver.
 */
using System.Collections.Generic;
using Facebook.Unity;
using MiniJSON;
using UnityEngine;
using AndroidJavaClass = UnityEngine.AndroidJavaClass;

/*!
 \brief Wrapper for google play IAP or apple store kit
 */
public class IAP : MonoBehaviour
{
    /// domain name
    public const string kDomain = "iap";

    /// <summary>
    /// Store listing for one product; price is kept as the text the native side sends. serialize
    /// and deserialize use the same four keys.
    /// </summary>
    public class ProductInfo : ISerializable
    {
        public string sku;
        public string name;
        public string description;
        public string price;

        public ProductInfo()
        {
        }

        public void deserialize(Dictionary dict)
        {
            sku = dict.stringValueForKey("sku");
            name = dict.stringValueForKey("name");
            description = dict.stringValueForKey("description");
            price = dict.stringValueForKey("price");
        }

        public Dictionary serialize()
        {
            return new Dictionary
            {
                {"sku", this.sku},
                {"name", this.name},
                {"description", this.description},
                {"price", this.price}
            };
        }
    }

    /// <summary>
    /// Only one completion per kind is held: a new request replaces any earlier completion still
    /// waiting, and that earlier one is then never called.
    /// </summary>
    public delegate void RequestProductInfoCompletionMethod(ProductInfo[] products, Error error);

    public delegate void RestorePurchasesCompletionMethod(string[] skus, Error error);

    public delegate void PurchaseCompletionMethod(string sku, bool cancel, Error error);


    /// <summary>
    /// Each helper makes a fresh AndroidJavaClass handle and calls one static method on it;
    /// AndroidJavaClass works only in the Android player.
    /// </summary>
    static void _startService(string receiver)
    {
        AndroidJavaClass iap = new AndroidJavaClass("com.lanvedex.ctengine.purchase.IAP");
        iap.CallStatic("startService", receiver);
    }

    static bool _permitsPurchases()
    {
        AndroidJavaClass iap = new AndroidJavaClass("com.lanvedex.ctengine.purchase.IAP");
        bool result = iap.CallStatic<bool>("permitsPurchases");
        return result;
    }

    /// <summary>
    /// An empty sku array returns false without calling native code; otherwise the skus go over as
    /// one JSON string, e.g. [a, b] becomes {"skus":["a","b"]}.
    /// </summary>
    static bool _requestProductsInfo(string[] skus, int length)
    {
        if (skus.Length == 0)
        {
            return false;
        }

        Dictionary dict = new Dictionary();
        dict.Add("skus", skus);
        AndroidJavaClass iap = new AndroidJavaClass("com.lanvedex.ctengine.purchase.IAP");
        bool result = iap.CallStatic<bool>("requestProductsInfo", Json.Serialize(dict));

        return result;
    }

    static bool _startPurchase(string sku, bool consumable)
    {
        AndroidJavaClass iap = new AndroidJavaClass("com.lanvedex.ctengine.purchase.IAP");
        bool result = iap.CallStatic<bool>("startPurchase", sku, consumable);

        return result;
    }

    static bool _restorePurchases()
    {
        AndroidJavaClass iap = new AndroidJavaClass("com.lanvedex.ctengine.purchase.IAP");
        bool result = iap.CallStatic<bool>("restorePurchases");

        return result;
    }

    /*!
     *  \return the default instance of IAP
     */
    public static IAP sharedService = null;

    private RequestProductInfoCompletionMethod m_reqProdInfoCompletion;

    private RestorePurchasesCompletionMethod m_restorePurchasesCompletion;

    private PurchaseCompletionMethod m_purchaseCompletion;

    /// <summary>
    /// The first instance becomes sharedService and a duplicate destroys its GameObject
    /// immediately; unlike GameCenter, nothing here keeps it across scene loads.
    /// </summary>
    void Awake()
    {
        if (null == sharedService)
        {
            sharedService = this;
        }
        else if (this != sharedService)
        {
            Debug.LogError("Multiple IAP instance detected on " + gameObject.name +
                           ", gameObject will be destroyed");
            DestroyImmediate(gameObject);
        }
    }

    void Start()
    {
        // start native service with unity receiver
        _startService(gameObject.name);
    }

    // Update is called once per frame
    void Update()
    {
    }

    /* the java receiver */

    protected void on_native_iap_message(string message)
    {
        Debug.Log("on_native_iap_message: " + message);

        // One message can answer several requests; each section below is handled on its own, and
        // the parsed error goes to whichever completions fire. Keys read: products_info (list of
        // product dictionaries), purchase (the sku), purchase_restore (list of skus), cancel, and
        // error with code and message.
        var dict = (Dictionary) Json.Deserialize(message);

        var products_info = dict.listForKey("products_info");
        var purchase = dict.stringValueForKey("purchase"); //also the sku
        var purchase_restore = dict.listForKey("purchase_restore");
        var cancel = dict.boolValueForKey("cancel"); //only if purchase not null
        Error error = null;
        var error_object = dict.dictionaryForKey("error");
        if (null != error_object)
        {
            var code = error_object.intValueForKey("code");
            var msg = error_object.stringValueForKey("message");
            // Native error codes are wrapped in an Error under the iap domain; error stays null
            // when the message has no error section.
            error = new Error(kDomain, code, msg);
        }

        if (null != products_info)
        {
            Debug.Log("Found products_info");
            // got product info
            // convert into products list
            ProductInfo[] products = null;
            if (null != products_info)
            {
                // Each list item is cast to a Dictionary with the ProductInfo keys and converted
                // in order, so products[i] matches products_info[i].
                products = new ProductInfo[products_info.Count];

                for (int i = 0; i < products_info.Count; i++)
                {
                    ProductInfo product = new ProductInfo();
                    product.deserialize((Dictionary) products_info[i]);
                    products[i] = product;
                }
            }

            if (this.m_reqProdInfoCompletion != null)
            {
                this.m_reqProdInfoCompletion(products, error);
                // Cleared after one call, so a later message with no new request reaches no
                // callback.
                this.m_reqProdInfoCompletion = null;
            }
        }

        if (purchase != null)
        {
            Debug.Log("Found purchase");
            if (m_purchaseCompletion != null)
            {
                // cancel and error come from the same message as the purchased sku.
                m_purchaseCompletion(purchase, cancel, error);
                m_purchaseCompletion = null;
            }
        }

        if (purchase_restore != null)
        {
            Debug.Log("Found purchase_restore");
            // got restored product skus
            string[] products_skus = null;
            if (null != purchase_restore)
            {
                products_skus = new string[purchase_restore.Count];

                for (int i = 0; i < purchase_restore.Count; i++)
                {
                    // Each item is cast to string and the array keeps the native order.
                    products_skus[i] = (string) purchase_restore[i];
                }
            }

            if (this.m_restorePurchasesCompletion != null)
            {
                this.m_restorePurchasesCompletion(products_skus, error);
                this.m_restorePurchasesCompletion = null;
            }
        }
    }

    public bool permitsPurchases()
    {
        return _permitsPurchases();
    }

    public bool requestProductsInfo(string[] skus, RequestProductInfoCompletionMethod completionBlock)
    {
        // The completion is stored before the native call so a reply that arrives during that call
        // still finds it; the return value is the native result, or false for an empty sku list.
        m_reqProdInfoCompletion = completionBlock;
        var result = _requestProductsInfo(skus, skus.Length);
        return result;
    }

    public bool startPurchase(string sku, bool consumable, PurchaseCompletionMethod completionBlock)
    {
        // Replaces any purchase completion still waiting before starting the native purchase.
        m_purchaseCompletion = completionBlock;
        var result = _startPurchase(sku, consumable);
        return result;
    }

    public bool restorePurchases(RestorePurchasesCompletionMethod completionBlock)
    {
        // Replaces any restore completion still waiting before asking the native side to restore.
        m_restorePurchasesCompletion = completionBlock;
        var result = _restorePurchases();
        return result;
    }
};
