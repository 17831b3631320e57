/*
 * Declares UserDto, an empty class with no members.
 */
namespace cyviDor.Dto
{
    class UserDto
    {
    }
}
