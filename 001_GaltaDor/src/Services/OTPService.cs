/*
 * Wraps the OTP endpoints of the API on top of BaseDataService, with "api/OTP" as its route. Both
 * calls build a URI from the configured API base address, the route and an action segment, then
 * post through the shared request provider and return an OTPResult. Generation sends an OTPModel
 * as the body. Validation puts the code in the path and sends no body. Errors are logged and
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Services;
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public class OTPService : BaseDataService<OTPModel>, IOTPService
    {
        /// <summary>
        /// The base class receives the route and two flags, and MockItems is preset with one sample
        /// OTPModel.
        /// </summary>
        public OTPService(IRequestProvider requestProvider) : base(requestProvider, "api/OTP", false, true)
        {
            MockItems = new List<OTPModel>()
            {
                new OTPModel()
                {
                    OTP = 1234
                }
            };
        }

        public async Task<OTPResult> Generate_OTP(OTPModel otp)
        {
            try
            {
                string uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase, "generate");

                return await _requestProvider.PostAsync<OTPResult>(uri, otp);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public async Task<OTPResult> Validate_OTP(int otp)
        {
            try
            {
                // The code becomes the last path segment in its decimal form. For example, 4821
                // adds the segment "4821" after "validate". The post body is null.
                string uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase, "validate", otp.ToString());

                return await _requestProvider.PostAsync<OTPResult>(uri, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

    }
}
