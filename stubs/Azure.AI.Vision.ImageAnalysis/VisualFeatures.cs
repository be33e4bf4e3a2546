// Stand-in for the NuGet package Azure.AI.Vision.ImageAnalysis: the VisualFeatures flags and their names on the wire.
using System;
using System.Collections.Generic;

namespace Azure.AI.Vision.ImageAnalysis
{
    /// <summary>
    /// Feature flags that combine bitwise; ToQueryValue lists the set flags as comma-joined names
    /// in one fixed order, whatever order they were combined in.
    /// </summary>
    [Flags]
    public enum VisualFeatures
    {
        None = 0,
        Tags = 1,
        Caption = 2,
        DenseCaptions = 4,
        Objects = 8,
        Read = 16,
        SmartCrops = 32,
        People = 64
    }

    internal static class VisualFeaturesNames
    {
        /// <summary>The service's "features" query value, e.g. "read" or "caption,read".</summary>
        public static string ToQueryValue(VisualFeatures visualFeatures)
        {
            var names = new List<string>();
            if ((visualFeatures & VisualFeatures.Tags) != 0) names.Add("tags");
            if ((visualFeatures & VisualFeatures.Caption) != 0) names.Add("caption");
            if ((visualFeatures & VisualFeatures.DenseCaptions) != 0) names.Add("denseCaptions");
            if ((visualFeatures & VisualFeatures.Objects) != 0) names.Add("objects");
            if ((visualFeatures & VisualFeatures.Read) != 0) names.Add("read");
            if ((visualFeatures & VisualFeatures.SmartCrops) != 0) names.Add("smartCrops");
            if ((visualFeatures & VisualFeatures.People) != 0) names.Add("people");
            return string.Join(",", names);
        }
    }
}
