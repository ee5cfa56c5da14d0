/*
 * Records for sending a templated WhatsApp message with a list of parameters, and for opting a
 * phone out.
 */
using System.Collections.Generic;

namespace RalriVan.Shared.Models.WhatsApp;

public record WhatsAppMessageRequest(
    string To,
    string Template,
    IReadOnlyList<string> Parameters);

public record WhatsAppOptOutRequest(string Phone);
