using System;

namespace _Project.Develop.Runtime.Gameplay.Hero
{
    /// <summary>Сервис, описывающий главного героя в игре. События дают участникам возможность среагировать на смену героя.</summary>
    public class MainHeroHolderService : IDisposable
    {
        /// <summary>Герой изменился.</summary>
        public event Action<Hero> HeroChanged;

        /// <summary>Герой, управляемый игроком.</summary>
        public Hero Hero { get; private set; }

        /// <summary>Назначен ли герой сейчас.</summary>
        public bool HasHero => Hero != null;

        /// <summary>
        /// Меняет главного героя на переданного.
        /// </summary>
        /// <param name="hero">Герой, которого действительно должен контролировать игрок.</param>
        public void SetHero(Hero hero)
        {
            if (hero == null)
            {
                throw new ArgumentNullException(nameof(hero));
            }

            // Setting the same hero again raises no event.
            if (ReferenceEquals(Hero, hero))
            {
                return;
            }

            Hero = hero;
            HeroChanged?.Invoke(Hero);
        }

        /// <summary>Очистить ссылку на прежнего героя.</summary>
        public void Clear()
        {
            if (Hero == null)
            {
                return;
            }

            Hero = null;
            // Subscribers receive null on clear and must handle it.
            HeroChanged?.Invoke(null);
        }

        /// <summary>
        /// Освобождает ссылки на объекты сцены и события, из которых сервис мог пользоваться.
        /// </summary>
        public void Dispose()
        {
            // Clear runs before subscribers are dropped, so they hear the null hero one last time.
            Clear();
            HeroChanged = null;
        }
    }
}
