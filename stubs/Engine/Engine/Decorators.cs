// Stand-in for the engine platform's text generators (Engine.Utils.TextGenerators) and management utilities
// (Engine.Managment): the texts of configuration objects and the colours of their conditions.
using System.Drawing;
using Core.Managment;
using Core.tree;

namespace Engine.Utils.TextGenerators
{
    /// <summary>
    /// Текст объекта: вид, номер и имя.
    /// </summary>
    public static class TextDecorator
    {
        /// <summary>
        /// Текст объекта; пустая строка, если объекта нет.
        /// </summary>
        public static string Run(CustomTreeNode node)
        {
            return node?.Text ?? string.Empty;
        }

        public static string RunDecorator(this CustomTreeNode node)
        {
            return Run(node);
        }
    }

    /// <summary>
    /// Текст объекта с его состоянием (для управляемых объектов).
    /// </summary>
    public static class StateTextDecorator
    {
        public static string Run(CustomTreeNode node)
        {
            var managment = node?.Info.GetManagmentInterface();
            return managment is ItemManagment ? $"{TextDecorator.Run(node)} ({managment.ManagmentItemCondition})" : TextDecorator.Run(node);
        }
    }

    /// <summary>
    /// Текст объекта, начинающийся с его адреса (номера).
    /// </summary>
    public class FirstAddressDecorator
    {
        private readonly CustomTreeNode node;

        public FirstAddressDecorator(CustomTreeNode node)
        {
            this.node = node;
        }

        public string Text()
        {
            return node == null ? string.Empty : $"{node.Info.Number}: {TextDecorator.Run(node)}";
        }
    }
}

namespace Engine.Managment
{
    /// <summary>
    /// Цвета состояний объектов управления.
    /// </summary>
    public static class ManagmentUtils
    {
        /// <summary>
        /// Цвет состояния (всегда из составляющих, не именованный): не готов - оранжево-красный, другие - белый.
        /// </summary>
        public static Color GetBrushByConditions(ManagmentItemCondition condition)
        {
            return condition == ManagmentItemCondition.NotReady ? Color.FromArgb(255, 69, 0) : Color.FromArgb(255, 255, 255);
        }
    }
}
