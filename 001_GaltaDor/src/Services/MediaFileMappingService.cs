/*
 * Binds the generic base data service to media file mappings under "api/MediaFileMapping", adding
 * no members of its own.
 */
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Models;
using JalteTo.Mobile.Core.Services;
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public class MediaFileMappingService : BaseDataService<MediaFileMapping>, IMediaFileMappingService
    {
        public MediaFileMappingService(IRequestProvider requestProvider) : base(requestProvider, "api/MediaFileMapping") { }
    }
}
