using System;
using System.Threading;
using System.Threading.Tasks;

namespace MelroLix.Desktop.Services;

/// <summary>
/// Debounce for typed searches and autosaves: each Run waits the delay and then calls the work,
/// unless a newer Run, Now or Cancel came first. The work gets a Ticket and checks
/// <see cref="Ticket.Current"/> after each await, so a late reply never replaces a newer one.
/// The wait resumes on the caller's context, so on the UI thread the work runs there too.
/// </summary>
public sealed class Typing
{
    private readonly int delayMs;
    private int generation;

    public Typing(int delayMs) => this.delayMs = delayMs;

    /// <summary>A turn of the work; it stays current until a newer Run, Now or Cancel.</summary>
    public sealed class Ticket
    {
        private readonly Typing owner;
        private readonly int id;
        internal Ticket(Typing owner, int id) { this.owner = owner; this.id = id; }
        public bool Current => Volatile.Read(ref owner.generation) == id;
    }

    /// <summary>A new current ticket, with no wait: for loads that start at once.</summary>
    public Ticket Now() => new(this, Interlocked.Increment(ref generation));

    /// <summary>Drops the pending run and makes every ticket handed out stale.</summary>
    public void Cancel() => Interlocked.Increment(ref generation);

    /// <summary>
    /// Waits the delay, then runs the work if nothing newer came. <paramref name="first"/> and
    /// <paramref name="force"/> (the two names callers use) skip the wait and run at once.
    /// </summary>
    public void Run(Func<Ticket, Task> work, bool first = false, bool force = false)
        => _ = RunAsync(work, first || force);

    private async Task RunAsync(Func<Ticket, Task> work, bool now)
    {
        var ticket = Now();
        if (!now)
        {
            await Task.Delay(delayMs);
            if (!ticket.Current) return;
        }
        await work(ticket);
    }
}
