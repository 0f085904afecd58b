/*
 * Serializable store product settings: ids, a consumable flag and a value, plus an availability
 * flag set at runtime. Create makes an available consumable for a given id.
 */
using System;
using UnityEngine;

[Serializable]
public class ProductInfo {

    [HideInInspector]
    public bool mIsAvailable;

    public string mProductId;
    public string mProductIdAndroid;

    public bool mIsConsumable = true;
    public int mValue = 1;

    public static ProductInfo Create(string inID) {

        return new ProductInfo()
        {

            mIsConsumable = true,
            mProductId = inID,
            mIsAvailable = true
        };
    }
}
