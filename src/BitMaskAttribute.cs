using System;
using UnityEngine;

/// <summary>
/// Shows a flags enum field in the inspector as a mask of the given enum type's values.
/// </summary>
public class BitMaskAttribute : PropertyAttribute
{
    public Type propType;

    public BitMaskAttribute(Type aType)
    {
        propType = aType;
    }
}
