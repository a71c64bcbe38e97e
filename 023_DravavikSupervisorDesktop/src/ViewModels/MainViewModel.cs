/*
 * Declares immutable records carrying communication parameters, diagnostic entries and diagnostic
 * alert notifications; being records, each compares by value.
 */
using System.Text.Json;
using System.Windows;
using Dravavik.Supervisor.Desktop.Services;

namespace Dravavik.Supervisor.Desktop.ViewModels;

public sealed record CommunicationParameterItem(
    string Group,
    string Name,
    string ConfiguredValue,
    string EffectiveValue,
    string Status);

/// <summary>
/// Severity appears twice: as text and as the integer SeverityOrder.
/// </summary>
public sealed record DiagnosticItem(
    string Code,
    string Source,
    string Severity,
    int SeverityOrder,
    string Title,
    bool IsActive,
    string Evidence,
    string LikelyCause,
    string CheckSteps,
    string RecommendedAction,
    string RelatedPoints);

/// <summary>
/// IsActive is passed separately from Diagnostic.IsActive, so the two values can differ.
/// </summary>
public sealed record DiagnosticAlertEventArgs(DiagnosticItem Diagnostic, bool IsActive);
