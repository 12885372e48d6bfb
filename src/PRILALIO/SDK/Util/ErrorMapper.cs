/*
 * Maps error categories and subcategories to values of T in one dictionary keyed by boxed enums.
 * An Error is looked up by its subcategory first, then by its category, and default(T) is returned
 * when neither is mapped.
 */
namespace PRILALIO.SDK.Util
{
    using PRILALIO.SDK.Contracts;
    using PRILALIO.SDK.Contracts.Enums.Errors;
    using System.Collections.Generic;

    public class ErrorMapper<T>
    {
        public void AddMapping(BaseCategory categoryKey, T value)
        {
            // Dictionary.Add throws ArgumentException when the same enum value is mapped twice,
            // through either overload.
            categoryMapper.Add(categoryKey, value);
        }

        public void AddMapping(System.Enum subCategorykey, T value)
        {
            categoryMapper.Add(subCategorykey, value);
        }

        private Dictionary<System.Enum, T> categoryMapper = new Dictionary<System.Enum, T>();

        public T this[Error key]
        {
            get
            {
                // When both the category and the subcategory of an Error are mapped, the
                // subcategory's value wins.
                if (categoryMapper.ContainsKey(key.SubCategory))
                {
                    return categoryMapper[key.SubCategory];
                }
                else if (categoryMapper.ContainsKey(key.Category))
                {
                    return categoryMapper[key.Category];
                }
                else
                {
                    return default(T);
                }
            }
        }

        public T this[System.Enum key]
        {
            get
            {
                // Both branches look up the same boxed enum value, so a BaseCategory key and any
                // other enum key behave alike: the mapped value, or default(T) when there is none.
                if (key is BaseCategory)
                {
                    if (categoryMapper.ContainsKey((BaseCategory)key))
                    {
                        return categoryMapper[(BaseCategory)key];
                    }
                    else
                    {
                        return default(T);
                    }
                }
                else
                {
                    if (categoryMapper.ContainsKey(key))
                    {
                        return categoryMapper[key];
                    }
                    else
                    {
                        return default(T);
                    }
                }
            }
        }
    }
}
