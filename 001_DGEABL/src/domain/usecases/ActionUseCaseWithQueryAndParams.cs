/*
 * Base for use cases that run a query and then act on its result: Execute passes the selector to
 * the query and returns whatever Act makes of the query's output.
 */
using System;
using DG.EA.BL.ports;

namespace DG.EA.BL.domain.usecases
{
    internal abstract class ActionUseCaseWithQueryAndParams<TOut, QIn, QOut>
    {
        private readonly IQuery<QIn, QOut> _Query;

        protected ActionUseCaseWithQueryAndParams(IQuery<QIn, QOut> query)
        {
            // A null query is rejected at construction with ArgumentNullException.
            _Query = query ?? throw new ArgumentNullException(nameof(query));
        }

        public virtual TOut Execute(params QIn[] selector)
        {
            var result = _Query.Execute(selector);
            return Act(result);
        }

        protected abstract TOut Act(QOut data);
    }
}
