// Stand-in for the engine platform's configuration tree (Core.tree.TreeBuilders): the kinds of a new project.
namespace Core.tree.TreeBuilders
{
    /// <summary>
    /// Как строится дерево нового проекта.
    /// </summary>
    public enum BuilderTypeEnum
    {
        Object
    }

    /// <summary>
    /// Вид контроллера сегмента нового проекта.
    /// </summary>
    public enum KsgTypeEnum
    {
        KSG
    }

    /// <summary>
    /// Вид системы нового проекта.
    /// </summary>
    public enum SystemTypeEnum
    {
        Indus
    }
}
