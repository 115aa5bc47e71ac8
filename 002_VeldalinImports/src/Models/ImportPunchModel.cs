/*
 * Describes one row of a punch item import as string properties. HeaderName ties each one to a
 * column title and an index, running from 0 to 18 in declaration order, and validation attributes
 * are stacked beside it. Next to several text columns sits a nullable long property with no
 * attributes, and AssigneeIds pairs with the multi-email Assigned To column as a list. The setters
 * store values as given, with no cleaning step.
 */
using Veldalin.Imports.Attributes;
using Veldalin.Imports.Attributes.Validations;
using System;
using System.Collections.Generic;

namespace Veldalin.Imports.Models
{
    public class ImportPunchModel : BaseImportModel
    {
        /// <summary>
        /// Nullable id with no HeaderName, so it is not one of the 19 column properties.
        /// </summary>
        public long? Id { get; set; }

        /// <summary>
        /// Five columns carry NotBlank: Item Name, Punch Item Number, Punch Item Manager, Created
        /// By and Final Approver. Every other column may be left empty.
        /// </summary>
        [HeaderName("Item Name", 0)]
        [ NotBlank, AllCharactersValid, ShorterThan(255) ]
        public string ItemName { get; set; }

        [HeaderName("Punch Item Number", 1)]
        [ NotBlank, AllCharactersValid, Numeric(false) ]
        public string PunchItemNumber { get; set; }

        [HeaderName("Punch Item Manager", 2)]
        [ NotBlank, AllCharactersValid, ValidSingleEmail ]
        public string PunchItemManager { get; set; }
        /// <summary>
        /// Id partner for the Punch Item Manager text. Like the other unattributed long? properties
        /// here, it starts as null.
        /// </summary>
        public long? PunchItemManagerId { get; set; }

        [HeaderName("Created By", 3)]
        [ NotBlank, AllCharactersValid, ValidSingleEmail ]
        public string CreatedBy { get; set; }
        public long? CreatedById { get; set; }

        /// <summary>
        /// The only person column that takes ValidMultipleEmail and lacks NotBlank.
        /// </summary>
        [HeaderName("Assigned To", 4)]
        [ AllCharactersValid, ValidMultipleEmail ]
        public string AssignedTo { get; set; }

        [HeaderName("Final Approver", 5)]
        [ NotBlank, AllCharactersValid, ValidSingleEmail ]
        public string FinalApprover { get; set; }
        public long? FinalApproverId { get; set; }

        [HeaderName("Location", 6)]
        [ AllCharactersValid ]
        public string Location { get; set; }
        public long? LocationId { get; set; }

        [HeaderName("Trade", 7)]
        [ AllCharactersValid ]
        public string Trade { get; set; }
        public long? TradeId { get; set; }

        /// <summary>
        /// Schedule Impact and Cost Impact accept the same five SpecificMatch values.
        /// </summary>
        [HeaderName("Schedule Impact", 8)]
        [ AllCharactersValid, SpecificMatch(true, "tbd", "n_a", "no_impact", "yes_unknown", "yes_known") ]
        public string ScheduleImpact { get; set; }

        [HeaderName("Schedule Impact Days", 9)]
        [ AllCharactersValid, Numeric(false) ]
        public string ScheduleImpactDays { get; set; }

        [HeaderName("Cost Code", 10)]
        [ AllCharactersValid ]
        public string CostCode { get; set; }
        public long? CostCodeId { get; set; }

        [HeaderName("Punch Item Type", 11)]
        [ AllCharactersValid ]
        public string PunchItemType { get; set; }
        public long? PunchItemTypeId { get; set; }

        [HeaderName("Due Date", 12)]
        [ AllCharactersValid, DateFormat ]
        public string DueDate { get; set; }

        [HeaderName("Priority", 13)]
        [ AllCharactersValid, SpecificMatch(true, "low", "medium", "high") ]
        public string Priority { get; set; }

        [HeaderName("Cost Impact", 14)]
        [ AllCharactersValid, SpecificMatch(true, "tbd", "n_a", "no_impact", "yes_unknown", "yes_known") ]
        public string CostImpact { get; set; }

        [HeaderName("Cost Impact Amount", 15)]
        [ AllCharactersValid, Numeric(true) ]
        public string CostImpactAmount { get; set; }

        [HeaderName("Reference", 16)]
        [ AllCharactersValid ]
        public string Reference { get; set; }

        [HeaderName("Description", 17)]
        [ AllCharactersValid ]
        public string Description { get; set; }

        [HeaderName("Comments", 18)]
        [ AllCharactersValid ]
        public string Comments { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null, so entries can be added without a null check.
        /// </summary>
        public List<long?> AssigneeIds { get; set; } = new List<long?>();
    }
}
