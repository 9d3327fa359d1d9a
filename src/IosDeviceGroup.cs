using System;

/// <summary>
/// One group of iOS devices in LowEndDevice's inspector list.
/// </summary>
[Serializable]
public class IosDeviceGroup
{
}
