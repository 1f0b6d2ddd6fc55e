/*
 * Diagnostic hub contract. Statements are sent in and read back per DiagnosticStatmentGroup.
 * Subscribers are added and removed through Sub and Unsub with the same delegate. A task is
 * started with a double initial delay and interval, and stopped separately.
 */
using System;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum.Diagnostic;

namespace Puzzle.Predefine.Interfaces.Diagnostic
{
    public interface IDiagnosticManager
    {
        void SendDiagnosticStatement(DiagnosticStatementBase statement);

        DiagnosticStatmentGroup[] GetGroups();

        DiagnosticStatementBase[] GetStatements(DiagnosticStatmentGroup group);

        void StartDiagnosticTask(double initDelay, double interval);

        void StopDiagnosticTask();

        void Sub(Action<DiagnosticStatementBase> onUpdate);

        void Unsub(Action<DiagnosticStatementBase> onUpdate);
    }
}
