/*
 * Holds the current block reason, where null means not blocked, and raises Changed only when a
 * different reason is reported.
 */
using RalriVan.Shared.Enums;

namespace RalriVan.Services.Offline
{
    /// <inheritdoc cref="ICompanyGate" />
    public class CompanyGate : ICompanyGate
    {
        /// <inheritdoc />
        public CompanyBlockReason? Reason { get; private set; }

        /// <inheritdoc />
        public bool IsDisabled => Reason is not null;

        /// <inheritdoc />
        public event Action<CompanyBlockReason?>? Changed;

        /// <inheritdoc />
        public void Report(CompanyBlockReason? reason)
        {
            if (Reason == reason)
            {
                return;
            }

            // Reason is set before the event, so handlers reading it see the new value.
            Reason = reason;
            Changed?.Invoke(reason);
        }
    }
}
