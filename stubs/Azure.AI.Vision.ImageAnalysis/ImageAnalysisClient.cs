// Stand-in for the NuGet package Azure.AI.Vision.ImageAnalysis: ImageAnalysisClient. Like the real client it sends,
// through the Azure.Core pipeline, POST {endpoint}computervision/imageanalysis:analyze?features=...&api-version=2023-10-01
// with the image bytes and the key in Ocp-Apim-Subscription-Key, and reads the JSON answer.
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;
using Azure.Core.Pipeline;

namespace Azure.AI.Vision.ImageAnalysis
{
    public class ImageAnalysisClientOptions : ClientOptions
    {
    }

    public class ImageAnalysisClient
    {
        #region Fields

        private const string ApiVersion = "2023-10-01";
        private const string KeyHeader = "Ocp-Apim-Subscription-Key";

        private readonly Uri _endpoint;
        private readonly HttpPipeline _pipeline;

        #endregion

        #region Constructors

        public ImageAnalysisClient(Uri endpoint, AzureKeyCredential credential)
            : this(endpoint, credential, new ImageAnalysisClientOptions())
        {
        }

        /// <summary>
        /// Only a key credential is taken here, whereas the library's client also accepts a
        /// TokenCredential.
        /// </summary>
        public ImageAnalysisClient(Uri endpoint, AzureKeyCredential credential, ImageAnalysisClientOptions options)
        {
            _endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
            if (credential == null)
                throw new ArgumentNullException(nameof(credential));

            _pipeline = HttpPipelineBuilder.Build(options ?? new ImageAnalysisClientOptions(), new KeyHeaderPolicy(credential));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Unlike the library's AnalyzeAsync, this stub has no ImageAnalysisOptions parameter
        /// (language, gender-neutral caption, smart-crop ratios, model version) and no overload
        /// taking an image URL, so every request carries only the features and api-version query
        /// values.
        /// </summary>
        public virtual async Task<Response<ImageAnalysisResult>> AnalyzeAsync(BinaryData imageData, VisualFeatures visualFeatures, CancellationToken cancellationToken = default)
        {
            if (imageData == null)
                throw new ArgumentNullException(nameof(imageData));

            using (HttpMessage message = _pipeline.CreateMessage())
            {
                Request request = message.Request;
                request.Method = RequestMethod.Post;
                request.Uri.Reset(_endpoint);
                request.Uri.AppendPath("/computervision/imageanalysis:analyze", false);
                request.Uri.AppendQuery("features", VisualFeaturesNames.ToQueryValue(visualFeatures), true);
                request.Uri.AppendQuery("api-version", ApiVersion, true);
                request.Headers.Add("Accept", "application/json");
                request.Headers.Add("Content-Type", "application/octet-stream");
                request.Content = RequestContent.Create(imageData);

                await _pipeline.SendAsync(message, cancellationToken).ConfigureAwait(false);

                Response response = message.Response;
                if (response.Status != 200)
                    throw new RequestFailedException(response);

                using (JsonDocument document = await JsonDocument.ParseAsync(response.ContentStream, default, cancellationToken).ConfigureAwait(false))
                {
                    return Response.FromValue(ImageAnalysisResult.FromJson(document.RootElement), response);
                }
            }
        }

        #endregion

        #region Nested types

        /// <summary>Puts the key in the Ocp-Apim-Subscription-Key header of every request.</summary>
        private sealed class KeyHeaderPolicy : HttpPipelineSynchronousPolicy
        {
            private readonly AzureKeyCredential _credential;

            public KeyHeaderPolicy(AzureKeyCredential credential)
            {
                _credential = credential;
            }

            public override void OnSendingRequest(HttpMessage message)
            {
                base.OnSendingRequest(message);
                message.Request.Headers.SetValue(KeyHeader, _credential.Key);
            }
        }

        #endregion
    }
}
