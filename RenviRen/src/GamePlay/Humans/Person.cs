/*
 * Holds a person's first and last name, set once by the constructor.
 */
namespace RenviRen.GamePlay.Humans
{
    public class Person
    {
        public string FirstName { get; private set; }
        public string LastName { get; private set; }

        public Person(string firstName, string lastName)
        {
            this.FirstName = firstName;
            this.LastName = lastName;
        }
    }
}
