using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Imports.ViewModels
{
    /// <summary>
    /// Represents the JSON structure of a release.
    /// </summary>
    public class Release
    {
        /// <summary>
        /// Gets or sets the released version.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the release date.
        /// </summary>
        [JsonProperty("release_date")]
        public DateTimeOffset ReleaseDate { get; set; }

        /// <summary>
        /// Gets or sets the release notes.
        /// </summary>
        [JsonProperty("notes")]
        public IReadOnlyCollection<string> Notes { get; set; }
    }
}
