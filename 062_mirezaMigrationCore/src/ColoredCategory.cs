/*
 * Holds a category name and an integer color index; the index starts at -1, so an instance whose
 * index was never set can be recognised.
 */
namespace mireza.Migration.Core
{
    public class ColoredCategory
    {
        private string _name;

        private int _colorIndex = -1;

        public ColoredCategory()
        {

        }

        public string Name
        {
            get => this._name;
            set => this._name = value;
        }

        public int ColorIndex
        {
            get => this._colorIndex;
            set => this._colorIndex = value;
        }
    }
}
