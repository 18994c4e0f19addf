/*
 * Base for use cases that run a command: Execute passes the data through ApplyPreConditionRules
 * and hands the command the returned value, which may replace the original. A null command throws
 * at construction.
 */
using System;
using DG.EA.BL.ports;

namespace DG.EA.BL.domain.usecases
{
    internal abstract class CommandUseCase<TIn>
    {
        private readonly ICommand<TIn> _Command;

        protected CommandUseCase(ICommand<TIn> command)
        {
            _Command = command ?? throw new ArgumentNullException(nameof(command));
        }

        public virtual void Execute(TIn data)
        {
            data = ApplyPreConditionRules(data);
            _Command.Execute(data);
        }

        protected abstract TIn ApplyPreConditionRules(TIn data);
    }
}
