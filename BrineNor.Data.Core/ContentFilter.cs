using System;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BrineNor.Data.Core
{
    public static class ContentFilter
    {
        /// <summary>
        /// A filter object needs every listed property to match, and a missing property counts as
        /// null. A filter array needs any item to match any value item. Scalars compare as dates
        /// when both sides parse, otherwise by their JSON text.
        /// </summary>
        public static bool IsMatch(JsonNode filter, JsonNode? value, StringComparison comparisonType)
        {
            // trivial case
            if (value == null)
                return filter == null;
            
            if (filter == null)
                return false;

            // match each property in the filter object
            if (filter is JsonObject filterObj)
            {
                if (value is not JsonObject valueObj)
                    return false;

                foreach (var kvp in filterObj)
                {
                    // When the property is absent, propertyValue is null, so only a null filter
                    // value matches it.
                    valueObj.TryGetPropertyValue(kvp.Key, out var propertyValue);
                    if (!IsMatch(kvp.Value, propertyValue, comparisonType))
                        return false; // fail fast if any property doesn't match
                }

                return true;
            }
            // match any value in the filter array
            else if (filter is JsonArray filterArray)
            {
                // This check comes before the type test, so an empty filter array matches even a
                // non-array value.
                if (filterArray.Count == 0)
                    return true; // empty array matches everything

                // A scalar value is not treated as a one-item array, so a filter like [1] never
                // matches a value of 1.
                if (value is not JsonArray valueArray)
                    return false;

                foreach (var filterItem in filterArray)
                {
                    foreach (var valueItem in valueArray)
                    {
                        if (IsMatch(filterItem, valueItem, comparisonType))
                            return true; // match any will succeed
                    }
                }
            }
            // individual value - simple comparison - need to consider types
            else if (filter is JsonValue)
            {
                // Handle null comparisons
                if (filter.GetValueKind() == JsonValueKind.Null || value.GetValueKind() == JsonValueKind.Null)
                    return filter.GetValueKind() == value.GetValueKind();

                // handle conversion of json values to comparable values
                if (TryGetDateTime(filter, out var filterDateTime) && TryGetDateTime(value, out var valueDateTime))
                    return filterDateTime == valueDateTime;

                // fallback serializes both and compares string representations
                return string.Equals(filter.ToJsonString(), value.ToJsonString(), comparisonType);
            }

            // Reached when no array pair matches, or when the node is some other JsonNode type.
            return false;
        }
        
        private static bool TryGetDateTime(JsonNode node, out DateTimeOffset value)
        {
            if (node is JsonValue jsonValue)
            {
                // Try DateTimeOffset first (preserves offset)
                if (jsonValue.TryGetValue<DateTimeOffset>(out value))
                    return true;
                
                // Fall back to DateTime and convert to DateTimeOffset
                if (jsonValue.TryGetValue<DateTime>(out var dateTime))
                {
                    // Local times are made UTC first, so the offset comes out as zero instead of
                    // the machine's local offset.
                    if (dateTime.Kind == DateTimeKind.Local)
                        dateTime = dateTime.ToUniversalTime();
                    value = new DateTimeOffset(dateTime);
                    return true;
                }
            }
            
            value = default;
            return false;
        }
    }
}
