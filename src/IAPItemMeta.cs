/*
 * Holds one in-app purchase item read from a Dictionary (id, currency amount and type, name, sku,
 * category) plus an IAP.ProductInfo attached later through productInfo. While no product info is
 * attached, name falls back to the read name, price returns "$Free" and isValid is false.
 */
using System.Collections.Generic;
using UnityEngine;

public class IAPItemMeta : ISerializable
{
    public const string kId = "id";
    public const string kCurrency = "currency";
    /// <summary>
    /// The key is spelled "curency_type" and must match the source data exactly as written.
    /// </summary>
    public const string kCurrencyType = "curency_type";
    public const string kName = "name";
    public const string kSku = "sku";
    public const string kCategory = "category";

    
    int m_id;
    int m_currency;
    int m_currencyType;
    string m_name;
    string m_sku;
    int m_category;
    IAP.ProductInfo m_productInfo;

    
    public IAPItemMeta() {}

	public void deserialize(Dictionary dict)
	{
        m_id = dict.intValueForKey(kId, 0);
        m_currency = dict.intValueForKey(kCurrency, 0);
        m_currencyType = dict.intValueForKey(kCurrencyType, 0);
        m_name = dict.stringValueForKey(kName, null);
        m_sku = dict.stringValueForKey(kSku, null);
        m_category = dict.intValueForKey(kCategory, 0);
	}

	public Dictionary serialize()
    {
        return null;
    }

    
    public int id { get { return m_id; } }
    
    public int currency { get { return m_currency; } }
    
    public int currencyType { get { return m_currencyType; } }
    
    public string name
    {
        get { return (null != m_productInfo) ? m_productInfo.name : m_name; }
    }
    
    public string sku { get { return m_sku; } }
    
    public IAP.ProductInfo productInfo { get { return m_productInfo; } set { m_productInfo = value; } }
    
    public string price
    {
        get { return (null != m_productInfo) ? m_productInfo.price : "$Free"; }
    }
    
    public bool isValid { get { return (null != m_productInfo); } }
    
    /// <summary>
    /// The setter ignores its value, so category changes only through deserialize.
    /// </summary>
    public int category { get { return m_category; } set { } }
}
