/// <summary>
/// Reports itself as a line item whose descriptions append a suffix, built from the count given at
/// construction, to the base description; the full description adds two more pieces after that
/// suffix.
/// </summary>
internal sealed class LineFormatter : ItemBase {
    private int count;

    public int Count {
        get {
            return count;
        }

    }

    public LineFormatter(ItemContext context, int count): base (context) {
        this.count = count;
    }

    public override ItemKind Kind {
        get {
            return ItemKind.Line;
        }

    }

    public override string Description {
        get {
            return string.Concat(base.Description, BuildSuffix());
        }

    }

    /// <summary>
    /// Starts from base.Description, not base.FullDescription.
    /// </summary>
    public override string FullDescription {
        get {
            return string.Concat(base.Description, BuildSuffix(), TextResources.iw("", 62134), Symbols.qu);
        }

    }

    private string BuildSuffix() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append(TextResources.iw("", 62135));
        // Only indices below count - 1 append the separator, so it appears count - 1 times: count
        // 3 gives two, while count 1, zero or negative gives none.
        for (int index = 0; index < count; index++) {
            if (index < count - 1)
                builder.Append(TextResources.iw("", 58993));
        }

        builder.Append(TextResources.iw("", 59034));
        return builder.ToString();
    }
}
