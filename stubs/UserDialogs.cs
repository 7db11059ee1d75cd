// Stand-in for Acr.UserDialogs, not that library: the phone's dialogs are the console. An alert is
// printed; a question is printed with its choices and answered by the next input line.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void Alert(string message);
        Task<bool> ConfirmAsync(string message, string title, string okText, string cancelText);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new ConsoleDialogs();
    }

    class ConsoleDialogs : IUserDialogs
    {
        public void Alert(string message) => Console.WriteLine("[alert] " + message);

        public Task<bool> ConfirmAsync(string message, string title, string okText, string cancelText)
        {
            Console.WriteLine($"[confirm] {title} {message} ({okText} / {cancelText})");
            return Task.FromResult(Console.ReadLine()?.Trim() == okText);
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            Console.WriteLine($"[choose] {title} ({string.Join(" / ", buttons)} / {cancel})");
            var answer = Console.ReadLine()?.Trim();
            return Task.FromResult(buttons.Contains(answer) ? answer : cancel);
        }
    }
}
