/*
 * Lists of MediaFileMapping. GetItemsAsync can force a refresh and filter with an expression.
 * DownloadItemsAsync can clear existing items and takes an optional cancellation token.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using GaltaDor.Models;

namespace GaltaDor.Services
{
	public interface IMediaFileMappingService
	{
		Task<List<MediaFileMapping>> GetItemsAsync(bool forceRefresh = false, Expression<Func<MediaFileMapping, bool>> whereClauses = null);

		Task<List<MediaFileMapping>> DownloadItemsAsync(bool clearExisting = true, CancellationToken? cancellationToken = null);
	}
}
