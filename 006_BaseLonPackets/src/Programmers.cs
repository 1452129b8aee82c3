// The packet files import Core.Programmers, a namespace of the wider program that supplies nothing
// they use.
namespace Core.Programmers
{
}
