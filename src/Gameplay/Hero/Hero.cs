using System;
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Utilities.Controllers;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Hero
{
    /// <summary>Доменная сущность главного героя поверх визуально-физической оболочки персонажа.</summary>
    public class Hero : IDisposable, IInteractor
    {
        /// <summary>
        /// Set once by the factory. Until then, enabling and disabling control do nothing.
        /// </summary>
        private Controller _controller;

        /// <summary>Состояние оболочки персонажа.</summary>
        public Characters.Core.Character Character { get; }

        /// <summary>Точка тела для общей иерархии карри и применения ударов.</summary>
        public Transform BodyTransform => Character != null ? Character.BodyTransform : null;

        /// <summary>Удалил ли враппер героя.</summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Создает героя поверх готового Character, спавн и настройку Controller выполняет фабрика.
        /// </summary>
        public Hero(Characters.Core.Character character)
        {
            if (character == null)
            {
                throw new ArgumentNullException(nameof(character));
            }

            Character = character;
        }

        /// <summary>Применить урон.</summary>
        public void TakeDamage(float damage)
        {
            if (IsDisposed)
            {
                return;
            }
        }

        /// <summary>Фабрика собирает готового героя, потому что ей нужен полный Controller.</summary>
        internal void SetController(Controller controller)
        {
            _controller = controller ?? throw new ArgumentNullException(nameof(controller));
        }

        /// <summary>Включить управление персонажем.</summary>
        public void EnableControl()
        {
            // Control is not re-enabled after disposal or after the character object has been
            // destroyed.
            if (IsDisposed || Character == null || Character.IsDestroyed)
            {
                return;
            }
            _controller?.Enable();
        }

        /// <summary>Выключить управление персонажем без уничтожения оболочки.</summary>
        public void DisableControl()
        {
            // There is no disposal check here, so Dispose can call this after setting its flag.
            _controller?.Disable();
        }

        /// <summary>Детерминированно выключает управление и отвязывает герой. Scene scope уничтожает Character.</summary>
        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            // Set before disabling, so the update service's removal check sees the hero as
            // disposed. Repeated calls do nothing.
            IsDisposed = true;
            DisableControl();
        }
    }
}
