/*
 * Declares one callback that carries a reminder's text and a sound path.
 */
using RenviRen.GamePlay.Coworkers;

namespace RenviRen.GamePlay.Coworkers
{
    public delegate void ReminderAvailable(string text, string soundPath);
}
