/*
 * Binds the shared data service to CameraPicture rows at api/CameraPicture, with mock mode on so
 * that live reads return MockItems.
 */
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Services;
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public class CameraPictureService : BaseDataService<CameraPicture>, ICameraPictureService
    {
        public CameraPictureService(IRequestProvider requestProvider) : base(requestProvider, "api/CameraPicture", useMockData: true) { }
    }
}
