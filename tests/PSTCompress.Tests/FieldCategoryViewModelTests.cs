/*
 * Checks that ResetCommand unticks only the category on show, and that an unmatched category name
 * keeps the current list.
 */
using PSTCompress.ViewModels;
using Xunit;

namespace PSTCompress.Tests;

public class FieldCategoryViewModelTests
{
    [Fact]
    public void ResetUnticksOnlyTheShownCategory()
    {
        var picker = new FieldCategoryViewModel();
        picker.ShowCategory("Contact");
        picker.ResetCommand.Execute(null);

        Assert.All(picker.CategoryFields["Contact"], f => Assert.False(f.IsSelected));
        // Mail keeps its default ticks, Subject and Mail Body.
        Assert.Equal(new[] { "Subject", "Mail Body" },
            picker.CategoryFields["Mail"].Where(f => f.IsSelected).Select(f => f.Name));

        // An unknown category leaves the shown list as it was.
        picker.ShowCategory("mail");
        Assert.Same(picker.CategoryFields["Contact"], picker.CurrentFields);
    }
}
