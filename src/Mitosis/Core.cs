/*
 * Shared enums for editor server and bundle choices and for numeric comparisons, plus a reusable
 * string builder and a Unix-time helper.
 */
using System;
using UnityEngine;

namespace Mitosis {
public static partial class Core {
    public enum EditorServerConfig {
        Local,
        Dev,
        QA,
        Staging,
        Production
    }

    public enum EditorBundleConfig {
        Local,
        Simulated,
        Server
    }

    public enum NumericComparision {
        Equal,
        NotEqual,
        Greater,
        GreaterOrEqual,
        Lesser,
        LesserOrEqual,
        BetweenInclusive,
        BetweenExclusive
    }

    static System.Text.StringBuilder _sharedStringBuilder = new System.Text.StringBuilder(512, 1024);
    /// <summary>
    /// Every call clears and hands out the same builder, so text held by an earlier caller is lost;
    /// capacity is capped at 1024 characters.
    /// </summary>
    public static System.Text.StringBuilder SharedStringBuilder(string content = null) {
        _sharedStringBuilder.Length = 0;

        if (content != null) {
            _sharedStringBuilder.Append(content);
        }

        return _sharedStringBuilder;
    }

    public static int EpochTime() {
        // Whole seconds since the Unix epoch in UTC, truncated to int.
        return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
    }
}
}
