/*
 * Version and build date strings shown by the VersionNumber label.
 */
using UnityEngine;

public static class CurrentBundleVersion
{
    public static readonly string Version = "1.0.1";
    public static readonly string BuildDate = "2018-01-19";
}
