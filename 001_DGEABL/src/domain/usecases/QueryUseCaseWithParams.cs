/*
 * Base for query use cases: Execute runs the selector through ApplyPreConditionRules, executes the
 * query with the returned selector, and passes the result through ApplyPostConditionRules before
 * returning it. A null query throws ArgumentNullException in the constructor.
 */
using System;
using DG.EA.BL.ports;

namespace DG.EA.BL.domain.usecases
{
    internal abstract class QueryUseCaseWithParams<TIn, TOut>
    {
        private readonly IQuery<TIn, TOut> _Query;

        protected QueryUseCaseWithParams(IQuery<TIn, TOut> query)
        {
            _Query = query ?? throw new ArgumentNullException(nameof(query));
        }

        public virtual TOut Execute(params TIn[] selector)
        {
            selector = ApplyPreConditionRules(selector);
            return ApplyPostConditionRules(_Query.Execute(selector));
        }

        protected abstract TIn[] ApplyPreConditionRules(TIn[] selector);
        protected abstract TOut ApplyPostConditionRules(TOut result);
    }
}
