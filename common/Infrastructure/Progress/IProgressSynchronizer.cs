using System.Threading;

namespace IS.DaldeNia.UI.Common.Infrastructure.Progress
{
    /// <summary>Ход длительной операции: этап, прогресс и отмена.</summary>
    public interface IProgressSynchronizer
    {
        /// <summary>Отмена операции.</summary>
        CancellationToken Token { get; }

        /// <summary>Название этапа.</summary>
        void SetState(string state);

        /// <summary>Прогресс этапа.</summary>
        void SetProgress(int current, int total);
    }
}
