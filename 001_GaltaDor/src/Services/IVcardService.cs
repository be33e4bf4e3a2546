/*
 * Reads Vcard lists with an optional refresh and an expression filter. Extracts business card data
 * from a Media item into a Contact, cancellable through a token source.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq.Expressions;
using GaltaDor.Models;
using System.Threading;
using JalteTo.Mobile.Core.Models;

namespace GaltaDor.Services
{
    public interface IVcardService
    {
        Task<List<Vcard>> GetItemsAsync(bool forceRefresh = false, Expression<Func<Vcard, bool>> whereClauses = null);

        Task<Contact> ExtractBusinessCardAsync(Contact bcard, Media media, CancellationTokenSource cancellationTokenSource);
    }
}
