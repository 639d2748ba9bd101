using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mitosis {
  [Serializable]
  public class AppConfigModel {
    public AppConfigModel() {
    }

    public int          CodeMajorVersion;
    public int          CodeMinorVersion;
    public int          CodeBuildNumber;

    public string       DefaultBackendUrl = string.Empty;
    public string       BackupBackendUrl = string.Empty;

    // Base of the CDN the remote asset bundles are downloaded from (a manifest's remotePath is appended).
    public string       CdnBaseUrl = string.Empty;

    // Base of the SignalFox analytics service (SignalFoxManager appends the table path).
    public string       SignalFoxBaseUrl = string.Empty;

    public Dictionary<string, string> DefaultEndpointMapping = new Dictionary<string, string>();

    public string       ServerAuthToken = string.Empty;

    /// <summary>
    /// Defaults to true, so JSON stored on the device is encrypted unless turned off.
    /// </summary>
    public bool         EncryptJsonOnDevice = true;
  }
}
