// The namespace that the table's state scripts name in their using lines; it holds no type of its own.
namespace Pokdeng.FSM
{
}
