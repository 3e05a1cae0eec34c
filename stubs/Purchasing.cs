// Stand-in for Unity IAP (namespace UnityEngine.Purchasing, imported by SceneMain) and for the
// game's billing plugin NorvitiaIapSystem. It answers unpaid: no product is owned and every
// purchase fails, unless a test sets TestPurchasesSucceed itself.
using System;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription,
    }
}

public class NorvitiaIapSystem
{
    static NorvitiaIapSystem instance;

    /// <summary>Only a test's own call sets this; purchases then succeed.</summary>
    public static bool TestPurchasesSucceed;

    public static NorvitiaIapSystem Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new NorvitiaIapSystem();
            }
            return instance;
        }
    }

    /// <summary>NorvitiaPlatform is a plain class, so the platform comes as an object.</summary>
    public void Setup(object platform)
    {
    }

    /// <summary>No product is owned, so there is nothing to update.</summary>
    public void UpdatePurchasedItems()
    {
    }

    /// <summary>Answers at once: (productId, paid).</summary>
    public void Purchase(string productId, Action<string, bool> onResult)
    {
        if (onResult != null)
        {
            onResult(productId, TestPurchasesSucceed);
        }
    }
}
