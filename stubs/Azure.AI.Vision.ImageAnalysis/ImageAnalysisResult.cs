// Stand-in for the NuGet package Azure.AI.Vision.ImageAnalysis: the result model of the Read feature
// (ImageAnalysisResult.Read.Blocks[].Lines[].Words[]), read from the service's JSON answer.
using System.Collections.Generic;
using System.Text.Json;

namespace Azure.AI.Vision.ImageAnalysis
{
    public class ImageAnalysisResult
    {
        internal ImageAnalysisResult(string modelVersion, ReadResult read)
        {
            ModelVersion = modelVersion;
            Read = read;
        }

        public string ModelVersion { get; }

        /// <summary>The text found in the image; null unless VisualFeatures.Read was asked for.</summary>
        public ReadResult Read { get; }

        /// <summary>
        /// Only modelVersion and readResult are read from the answer. The library's result also
        /// fills Caption, DenseCaptions, Metadata, Objects, People, SmartCrops and Tags, which this
        /// stub lacks, so asking for those features here yields nothing beyond Read.
        /// </summary>
        internal static ImageAnalysisResult FromJson(JsonElement root)
        {
            string modelVersion = root.TryGetProperty("modelVersion", out JsonElement version) ? version.GetString() : null;
            ReadResult read = null;
            if (root.TryGetProperty("readResult", out JsonElement readResult) && readResult.ValueKind == JsonValueKind.Object)
            {
                var blocks = new List<DetectedTextBlock>();
                if (readResult.TryGetProperty("blocks", out JsonElement blocksJson))
                {
                    foreach (JsonElement blockJson in blocksJson.EnumerateArray())
                    {
                        var lines = new List<DetectedTextLine>();
                        if (blockJson.TryGetProperty("lines", out JsonElement linesJson))
                        {
                            foreach (JsonElement lineJson in linesJson.EnumerateArray())
                            {
                                var words = new List<DetectedTextWord>();
                                if (lineJson.TryGetProperty("words", out JsonElement wordsJson))
                                {
                                    foreach (JsonElement wordJson in wordsJson.EnumerateArray())
                                    {
                                        words.Add(new DetectedTextWord(
                                            wordJson.GetProperty("text").GetString(),
                                            ReadPolygon(wordJson),
                                            wordJson.TryGetProperty("confidence", out JsonElement confidence) ? confidence.GetSingle() : 0f));
                                    }
                                }
                                lines.Add(new DetectedTextLine(lineJson.GetProperty("text").GetString(), ReadPolygon(lineJson), words));
                            }
                        }
                        blocks.Add(new DetectedTextBlock(lines));
                    }
                }
                read = new ReadResult(blocks);
            }
            return new ImageAnalysisResult(modelVersion, read);
        }

        private static IReadOnlyList<ImagePoint> ReadPolygon(JsonElement element)
        {
            var points = new List<ImagePoint>();
            if (element.TryGetProperty("boundingPolygon", out JsonElement polygon))
            {
                foreach (JsonElement point in polygon.EnumerateArray())
                    points.Add(new ImagePoint(point.GetProperty("x").GetInt32(), point.GetProperty("y").GetInt32()));
            }
            return points;
        }
    }

    public class ReadResult
    {
        internal ReadResult(IReadOnlyList<DetectedTextBlock> blocks)
        {
            Blocks = blocks;
        }

        public IReadOnlyList<DetectedTextBlock> Blocks { get; }
    }

    public class DetectedTextBlock
    {
        internal DetectedTextBlock(IReadOnlyList<DetectedTextLine> lines)
        {
            Lines = lines;
        }

        public IReadOnlyList<DetectedTextLine> Lines { get; }
    }

    public class DetectedTextLine
    {
        internal DetectedTextLine(string text, IReadOnlyList<ImagePoint> boundingPolygon, IReadOnlyList<DetectedTextWord> words)
        {
            Text = text;
            BoundingPolygon = boundingPolygon;
            Words = words;
        }

        public string Text { get; }

        public IReadOnlyList<ImagePoint> BoundingPolygon { get; }

        public IReadOnlyList<DetectedTextWord> Words { get; }
    }

    public class DetectedTextWord
    {
        internal DetectedTextWord(string text, IReadOnlyList<ImagePoint> boundingPolygon, float confidence)
        {
            Text = text;
            BoundingPolygon = boundingPolygon;
            Confidence = confidence;
        }

        public string Text { get; }

        public IReadOnlyList<ImagePoint> BoundingPolygon { get; }

        public float Confidence { get; }
    }

    public class ImagePoint
    {
        internal ImagePoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; }

        public int Y { get; }

        public override string ToString() => $"{{X={X}, Y={Y}}}";
    }
}
